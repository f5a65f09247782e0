using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The ribbon's show/hide toggle: true shows the job's task panes.
    public class RibbonShowHideMessage : PubSubEvent<bool> { }
}
