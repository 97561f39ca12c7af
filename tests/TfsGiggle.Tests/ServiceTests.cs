/*
 * Tests the engine behind its WCF endpoints. Each test hosts the service on a local port and talks
 * to it through an ISearch channel or the default Client. The tests cover indexing triggered by a
 * checkin notification, a changeset queued by hand, and a round trip on the default port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using TfsGiggle.Core;
using Xunit;
using static TfsGiggle.Tests.EngineFixture;

namespace TfsGiggle.Tests
{
    [Collection("Engine")]
    public class ServiceTests
    {
        private readonly EngineFixture _engine;

        public ServiceTests(EngineFixture engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Port 0 makes the OS pick an unused port; the listener is stopped so the port is released
        /// for the service host.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// uris[0] receives checkin notifications and uris[1] serves ISearch over plain TCP with no
        /// security; the channel factory is closed before the host is disposed.
        /// </summary>
        private static void WithEngineEndpoints(Action<Uri[], ISearch> use)
        {
            using (var wcf = new WCFUtil())
            {
                var uris = wcf.HostThisService(FreePort());
                var factory = new ChannelFactory<ISearch>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(uris[1]));
                use(uris, factory.CreateChannel());
                factory.Close();
            }
        }

        [Fact]
        public void CheckinNotificationIsIndexedAndFoundThroughTheSearchEndpoint()
        {
            const string path = "$/Service/Notified.cs";
            WithEngineEndpoints((uris, search) =>
            {
                var subscriptions = TfsUtil.SubscribeToCheckinEvents(TfsUrl, uris[0]);
                try
                {
                    // Checkin only commits without queueing, so indexing depends on the
                    // notification sent to uris[0].
                    Checkin("frank", "through the wire", new WorkItemData[0], Change(ChangeType.Add, path, "telegraphed"));

                    WaitForQuery(search.Query, "telegraphed", r => Finds(r, path));
                    Assert.True(search.GetNumberOfDocuments() > 0);
                    // The document id is looked up through the endpoint's own GetDocument, and
                    // reading that id back must give the same file.
                    Assert.Equal(path, search.GetDocument(DocumentId(search.GetDocument, path)).Files[0].Name);
                }
                finally
                {
                    // The subscription is removed even when an assertion fails, so the checkins of
                    // later tests are not sent to this closed endpoint.
                    TfsUtil.UnSubscribeToCheckinEvent(TfsUrl, subscriptions);
                }
            });
        }

        [Fact]
        public void ChangesetAddedByHandIsIndexed()
        {
            const string path = "$/Service/ByHand.cs";
            WithEngineEndpoints((uris, search) =>
            {
                var changesetId = Checkin("gina", "queued by hand", new WorkItemData[0], Change(ChangeType.Add, path, "handcrafted"));
                // The changeset is queued explicitly through the endpoint, since this checkin
                // neither queues it nor has a subscription.
                search.AddChangeset(_engine.CollectionId, changesetId);
                WaitForQuery(search.Query, "handcrafted", r => Finds(r, path));
            });
        }

        [Fact]
        public void DefaultClientFindsTheEngineOnItsDefaultPort()
        {
            using (var wcf = new WCFUtil())
            {
                wcf.HostThisService(8085);
                // Client and its Search property are not public, so both are reached by
                // reflection.
                using (var client = (Client)Activator.CreateInstance(typeof(Client), true))
                {
                    var search = (IAsyncSearch)typeof(Client).GetProperty("Search", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
                    // The asynchronous Begin/End pair with a blank query must return the
                    // blank-query message, proving the default client reached the host on port
                    // 8085.
                    Assert.Equal("userQuery is null or whitespace", search.EndQuery(search.BeginQuery(" ", null, null)).ErrorMessage);
                }
            }
        }
    }
}
