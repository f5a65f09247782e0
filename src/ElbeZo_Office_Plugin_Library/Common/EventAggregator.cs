namespace ElbeZo_Office_Plugin_Library.Common
{
    // The one message hub that the panels, the ribbon, the realtime link and the add-in share.
    public static class EventAggregator
    {
        public static readonly Prism.Events.EventAggregator ev = new Prism.Events.EventAggregator();
    }
}
