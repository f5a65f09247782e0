namespace TalvaVex
{
    // The part of ThisAddIn that VSTO's designer generates: the host hands in Excel's Application.
    public sealed partial class ThisAddIn
    {
        // The late-binding "no argument" value.
        private object missing = System.Type.Missing;

        protected override void Initialize()
        {
            base.Initialize();
            Application = GetHostItem<Microsoft.Office.Interop.Excel.Application>();
            Globals.ThisAddIn = this;
        }

        protected override void FinishInitialization()
        {
            InternalStartup();
        }

        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }
    }
}
