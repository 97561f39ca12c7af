/*
 * Gives scripts one-shot calls to the search service. Each public method finds the service address
 * from the TFS project active in a running Visual Studio, opens a synchronous ISearch channel over
 * the shared binding, makes one call and closes the channel. GetSearchConnectionUri returns null
 * when Visual Studio or its TFS context is unavailable, which the callers turn into
 * InvalidOperationException, and throws when no service is registered.
 */
using System;
using System.ServiceModel;
using TfsGiggle.Core;
using System.Diagnostics.CodeAnalysis;
using EnvDTE80;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TeamFoundation;
using System.Diagnostics;
using EnvDTE;
using System.ServiceModel.Channels;
using Microsoft.TeamFoundation.Client;

namespace TfsGiggle.Search
{
    public static class PowerShellClient
    {
        private static string GetSearchConnectionUri(Binding binding)
        {
            // Attaches to an already running Visual Studio instance through the running object
            // table, by its ProgID.
            DTE2 ide = (DTE2)Marshal.GetActiveObject("VisualStudio.DTE.10.0");
            if (ide == null)
            {
                Trace.TraceError("GetSearchConnectionUri:Could not get handle to Visual Studio");
                return null;
            }

            TeamFoundationServerExt teamFoundationServerExt =
                ide.GetObject(TfsGiggleSearchPackage.TeamFoundationServerExtService) as
                    TeamFoundationServerExt;

            // Without an active project context that has a domain URI there is no collection to
            // ask, so the method returns null.
            if (teamFoundationServerExt == null || teamFoundationServerExt.ActiveProjectContext == null ||
                String.IsNullOrWhiteSpace(teamFoundationServerExt.ActiveProjectContext.DomainUri))
            {
                Trace.TraceError("GetSearchConnectionUri:Could not get a TeamFoundationServerExt object");
                return null;
            }

            var tfs = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(teamFoundationServerExt.ActiveProjectContext.DomainUri));
            if (tfs == null)
            {
                Trace.TraceError("GetSearchConnectionUri:Could not get tfs with the url:{0}", teamFoundationServerExt.ActiveProjectContext.DomainUri);
                return null;
            }

            tfs.EnsureAuthenticated();
            var tfsGiggleUri = Client.GetRegisteredTfsGiggleUri(tfs);
            if (tfsGiggleUri == null)
            {
                throw new ArgumentException("No TfsGiggle service is registered");
            }

            // Same derivation as Client: the registered port plus one on the binding's scheme, so
            // port 8080 becomes 8081.
            string searchConnectionUri = string.Format("{0}://{1}:{2}/Search", binding.Scheme, tfsGiggleUri.DnsSafeHost, tfsGiggleUri.Port + 1);
            return new Uri(searchConnectionUri).AbsoluteUri;
        }

        public static QueryResultDTO Search(string userQuery)
        {
            var binding = Client.GetBinding();
            var uri = GetSearchConnectionUri(binding);
            if (uri == null)
            {
                throw new InvalidOperationException(Resources.ErrorNotConnected);
            }
            var address = new EndpointAddress(uri);

            // A new factory is built for every call and disposed when the using block ends, after
            // the channel has been closed.
            using (var channelFactory = new ChannelFactory<ISearch>(binding, address))
            {
                var channel = channelFactory.CreateChannel();
                var retValue = channel.Query(userQuery);
                ((ICommunicationObject)channel).Close();
                return retValue;
            }
        }

        public static void AddChangeset(string teamProjectCollectionId, int changesetId)
        {
            var binding = Client.GetBinding();
            var uri = GetSearchConnectionUri(binding);
            if (uri == null)
            {
                throw new InvalidOperationException(Resources.ErrorNotConnected);
            }
            var address = new EndpointAddress(uri);

            using (var channelFactory = new ChannelFactory<ISearch>(binding, address))
            {
                var channel = channelFactory.CreateChannel();
                // Sends the collection id and changeset id to the service; the call returns
                // nothing.
                channel.AddChangeset(teamProjectCollectionId, changesetId);
                ((ICommunicationObject)channel).Close();
            }
        }
    }
}
