using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The editor's value changed: the new text for the current field's cell.
    public class ValueChangedMessage : PubSubEvent<string> { }
}
