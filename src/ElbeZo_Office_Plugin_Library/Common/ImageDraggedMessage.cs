using System.Collections.Generic;
using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // One picture, or several, dropped on the panel: the files' paths.
    public class ImageDraggedMessage : PubSubEvent<List<string>> { }
}
