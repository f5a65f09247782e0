/*
 * Creates a MobileWebService aimed at the configured server URL, with UTF-8 for sending and
 * reading text.
 */
using System.Text;
using TalvaVex;

namespace ElbeZo_Office_Plugin_Library.RemoteSync
{
    public static class MobileWebServiceFactory
    {
        public static MobileWebService NewService()
        {
            return new MobileWebService { BaseAddress = Settings.Default.ServerUrl, Encoding = Encoding.UTF8 };
        }
    }
}
