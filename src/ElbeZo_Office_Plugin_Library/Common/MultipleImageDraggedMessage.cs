/*
 * Prism event carrying a list of strings for several dragged images.
 */
using System.Collections.Generic;
using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public class MultipleImageDraggedMessage : PubSubEvent<List<string>> { }
}
