/*
 * Keeps one SignalR hub connection. Connect opens it by long polling and publishes a reconnect
 * request with false if that fails. Send calls hub methods only while connected and otherwise
 * returns a finished task. ForceCloseConnection unhooks the drop handler before stopping, so a
 * deliberate close requests no reconnect.
 */
using System;
using System.Threading.Tasks;
using ElbeZo_Office_Plugin_Library.Common;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace TalvaVex.Common
{
    // The realtime link to the server's hub; a drop it did not ask for is published as a reconnect request.
    public class ExcelClient
    {
        private HubConnection _connection;
        private IHubProxy _hub;

        public bool IsConnected => _connection?.State == ConnectionState.Connected;

        public async Task Connect()
        {
            try
            {
                _connection = new HubConnection(Settings.Default.HubUrl, useDefaultUrl: false);
                _hub = _connection.CreateHubProxy("ExcelHub");
                await _connection.Start(new LongPollingTransport());
                // It is hooked only after Start succeeds, so a failed start takes the catch path
                // and publishes false instead of true.
                _connection.Closed += Dropped;
            }
            catch (Exception ex)
            {
                ExceptionPublisher.PublishEx(ex);
                EventAggregator.ev.GetEvent<SignalRReconnectMessage>().Publish(false);
            }
        }

        public void ForceCloseConnection()
        {
            // Connect must have run first, because _connection is null until then.
            _connection.Closed -= Dropped;
            _connection.Stop();
        }

        public Task Send(string method, params object[] args)
        {
            return IsConnected ? _hub.Invoke(method, args) : Task.CompletedTask;
        }

        private void Dropped()
        {
            EventAggregator.ev.GetEvent<SignalRReconnectMessage>().Publish(true);
        }
    }
}
