using Microsoft.Office.Interop.Excel;

namespace ElbeZo_Plugin
{
    // Steps through the open workbooks' windows so that Excel finishes loading the newest one.
    public class WindowSwitcher
    {
        private readonly Application _application;

        public WindowSwitcher(Application application)
        {
            _application = application;
        }

        public void SwitchToWindow(int first, int last)
        {
            for (int i = first; i <= last && i <= _application.Workbooks.Count; i++)
            {
                _application.Workbooks[i].Activate();
            }
        }
    }
}
