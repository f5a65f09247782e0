/*
 * Extends WebClient so that every request it builds gets a settable timeout. It posts DataSets as
 * XML strings with their schema, or a file as raw bytes, to named server paths, and returns the
 * reply as text or as a DataSet parsed from XML.
 */
using System;
using System.Data;
using System.IO;
using System.Net;

namespace ElbeZo_Office_Plugin_Library.RemoteSync
{
    // The server's web service, reached over plain HTTP; DataSets travel as XML with schema.
    public class MobileWebService : WebClient
    {
        /// <summary>
        /// In milliseconds, as WebRequest.Timeout takes it, so 100000 is 100 seconds.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Applied to each request that WebClient builds, because WebClient itself has no
            // timeout setting.
            request.Timeout = Timeout;
            return request;
        }

        public string SendMobileData(DataSet ds)
        {
            return UploadString("SendMobileData", ToXml(ds));
        }

        public DataSet SaveMobileRecord(DataSet ds)
        {
            return ToDataSet(UploadString("SaveMobileRecord", ToXml(ds)));
        }

        public string UploadFile(string jobId, string fileName, byte[] content)
        {
            // Both query values are escaped, so a name containing spaces or ampersands stays one
            // parameter; the byte reply is decoded with the client's Encoding.
            return Encoding.GetString(UploadData("UploadFile?jobId=" + Uri.EscapeDataString(jobId) + "&name=" + Uri.EscapeDataString(fileName), content));
        }

        internal static DataSet ToDataSet(string xml)
        {
            var ds = new DataSet();
            ds.ReadXml(new StringReader(xml));
            return ds;
        }

        private static string ToXml(DataSet ds)
        {
            var writer = new StringWriter();
            ds.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }
    }
}
