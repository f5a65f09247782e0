/*
 * Keeps one tab's field tables in order; FindTable returns the first table whose ID is equal, or
 * null if none is.
 */
using System.Collections.Generic;

namespace XmlImportExport
{
    // One tab's field tables.
    public class XTabBank
    {
        public List<XTable> Tables = new List<XTable>();

        public XTable FindTable(string id)
        {
            return Tables.Find(t => t.ID == id);
        }
    }
}
