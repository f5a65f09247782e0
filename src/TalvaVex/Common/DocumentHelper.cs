using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace TalvaVex.Common
{
    // A workbook's document properties and the add-in's per-workbook event switch.
    public static class DocumentHelper
    {
        private static readonly HashSet<Workbook> _skipAllEvents = new HashSet<Workbook>();

        // The custom document property's text, null when the workbook has none of that name.
        public static string ReadDocumentProperty(Workbook workbook, string name)
        {
            foreach (DocumentProperty property in workbook.CustomDocumentProperties)
            {
                if (property.Name == name)
                {
                    return property.Value?.ToString();
                }
            }
            return null;
        }

        public static bool GetSkipAllElbeZoEvents(Workbook workbook)
        {
            return _skipAllEvents.Contains(workbook);
        }

        public static void SetSkipAllElbeZoEvents(Workbook workbook, bool skip)
        {
            if (skip)
            {
                _skipAllEvents.Add(workbook);
            }
            else
            {
                _skipAllEvents.Remove(workbook);
            }
        }

        // Recalculates the workbook so that it shows current results.
        public static void Refresh(Workbook workbook)
        {
            workbook.Application.Calculate();
        }
    }
}
