using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// Hosts the engine's endpoints: the checkin notification at http on the port, and the search service at
    /// net.tcp on the port + 1, path /Search, where Client finds it from the registered address.
    /// </summary>
    public sealed class WCFUtil : IDisposable
    {
        private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        /// <summary>
        /// Returns the notification address, then the search address.
        /// </summary>
        public Uri[] HostThisService(int port)
        {
            _logger.Trace("port:{0}", port);
            var searchBinding = Client.GetBinding();
            var uris = new[]
                {
                    new Uri(string.Format("http://localhost:{0}/TfsGiggle/Notification", port)),
                    new Uri(string.Format("{0}://localhost:{1}/Search", searchBinding.Scheme, port + 1))
                };

            var notificationHost = new ServiceHost(typeof(CheckinNotificationService), uris[0]);
            var notificationBinding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8), new HttpTransportBindingElement());
            notificationHost.AddServiceEndpoint(typeof(ICheckinNotification), notificationBinding, string.Empty);
            _hosts.Add(notificationHost);

            var searchHost = new ServiceHost(typeof(SearchService), uris[1]);
            searchHost.AddServiceEndpoint(typeof(ISearch), searchBinding, string.Empty);
            _hosts.Add(searchHost);

            _hosts.ForEach(h => h.Open());
            _logger.Info("Hosting {0} and {1}", uris[0], uris[1]);
            return uris;
        }

        public void Dispose()
        {
            _logger.Trace("enter");
            foreach (var host in _hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
            _hosts.Clear();
        }
    }
}
