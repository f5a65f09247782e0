using System.Collections.Generic;

namespace XmlImportExport
{
    // The job's fields by tab: tab id to its bank of field tables.
    public class TemplateBank
    {
        public Dictionary<string, XTabBank> TabBanks = new Dictionary<string, XTabBank>();
    }
}
