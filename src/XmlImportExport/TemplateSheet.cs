namespace XmlImportExport
{
    // A worksheet of the template: the tab it shows and which group of that tab's values.
    public class TemplateSheet
    {
        public string TabSheet;
        public int XGroup;
    }
}
