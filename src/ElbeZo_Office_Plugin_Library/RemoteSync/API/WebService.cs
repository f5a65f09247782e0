/*
 * Calls the server's web service by GET, relative to the configured base address. Each call gets a
 * fresh MobileWebService from the factory and disposes it after the reply. DownloadJob parses its
 * reply as a DataSet from XML.
 */
using System.Data;

namespace ElbeZo_Office_Plugin_Library.RemoteSync.API
{
    public static class WebService
    {
        public static string UpdateUpdatedDate(string jobId)
        {
            return Get("UpdateUpdatedDate?jobId=" + jobId);
        }

        public static string Calculate(int scenarioId, int jobId)
        {
            return Get("Calculate?scenarioId=" + scenarioId + "&jobId=" + jobId);
        }

        public static DataSet DownloadJob(int jobId)
        {
            return MobileWebService.ToDataSet(Get("DownloadJob?jobId=" + jobId));
        }

        private static string Get(string path)
        {
            using (MobileWebService service = MobileWebServiceFactory.NewService())
            {
                return service.DownloadString(path);
            }
        }
    }
}
