using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The task pane's new width.
    public class JobMessage<T> : PubSubEvent<T> { }
}
