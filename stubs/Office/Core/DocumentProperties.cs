// Stand-in for Office's document properties and language settings (Microsoft.Office.Core), over ClosedXML's custom properties.
using System.Collections;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public class DocumentProperties : IEnumerable
    {
        IXLCustomProperties P;

        internal DocumentProperties(IXLCustomProperties p)
        {
            P = p;
        }

        public IEnumerator GetEnumerator()
        {
            return P.Select(p => new DocumentProperty { P = p }).GetEnumerator();
        }
    }

    public class DocumentProperty
    {
        internal IXLCustomProperty P;

        public string Name => P.Name;

        public dynamic Value
        {
            get => P.Value;
            set => P.Value = value;
        }
    }

    public class LanguageSettings
    {
        public LanguageSettings LanguageID => this;
        /// <summary>
        /// This stub always gives 1033 whatever the id, while Excel gives the installed UI
        /// language.
        /// </summary>
        public int this[MsoAppLanguageID id] => 1033;
    }
}
