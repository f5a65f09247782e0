namespace XmlImportExport
{
    // The job as built from the local database.
    public class JobBuilder
    {
        public TemplateBank Job = new TemplateBank();
    }
}
