using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    // The realtime link dropped (true: reconnect) or could not come back (false: stop).
    public class SignalRReconnectMessage : PubSubEvent<bool> { }
}
