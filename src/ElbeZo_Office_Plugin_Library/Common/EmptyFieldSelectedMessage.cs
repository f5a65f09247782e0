using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // A tree node was selected whose field has no cell in the workbook (empty) or has one.
    public class EmptyFieldSelectedMessage : PubSubEvent<string> { }
}
