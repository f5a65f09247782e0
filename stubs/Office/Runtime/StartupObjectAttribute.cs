// Stand-in for the VSTO runtime's StartupObjectAttribute (Microsoft.VisualStudio.Tools.Applications.Runtime).
namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    public class StartupObjectAttribute : System.Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }
}
