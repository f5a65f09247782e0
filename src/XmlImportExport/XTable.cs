using System.Collections.Generic;

namespace XmlImportExport
{
    // A field of the template: its id, its name and its value in each group of a repeated sheet.
    public class XTable
    {
        public string ID;
        public string FieldName;
        public List<string> Value = new List<string>();
    }
}
