using System;
using System.Net;
using System.Net.Sockets;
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
        public ServiceTests(EngineFixture engine)
        {
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CheckinNotificationIsIndexedAndFoundThroughTheSearchEndpoint()
        {
            const string path = "$/Service/Notified.cs";
            using (var wcf = new WCFUtil())
            {
                var uris = wcf.HostThisService(FreePort());
                var subscriptions = TfsUtil.SubscribeToCheckinEvents(TfsUrl, uris[0]);
                try
                {
                    Checkin("frank", "through the wire", new WorkItemData[0], Change(ChangeType.Add, path, "telegraphed"));

                    var factory = new ChannelFactory<ISearch>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(uris[1]));
                    var search = factory.CreateChannel();
                    WaitForQuery(search.Query, "telegraphed", r => Finds(r, path));
                    Assert.True(search.GetNumberOfDocuments() > 0);
                    Assert.Equal(path, search.GetDocument(DocumentId(search.GetDocument, path)).Files[0].Name);
                    factory.Close();
                }
                finally
                {
                    TfsUtil.UnSubscribeToCheckinEvent(TfsUrl, subscriptions);
                }
            }
        }
    }
}
