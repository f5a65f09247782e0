using System.Data;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;

namespace TalvaVex.Common
{
    // Whether a job shows the build panels (Jobs.BuildMainPanel).
    public class JobPanelSettings
    {
        public bool this[int jobId] => SqlCeHelper._ExecDataSet("select BuildMainPanel from Jobs where JobID = @p0", jobId)
            .Tables[0].Rows.Cast<DataRow>().Any(r => r["BuildMainPanel"].ToString() == "1");
    }
}
