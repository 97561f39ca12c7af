// Stand-in for TFS's client object model (Microsoft.TeamFoundation.Client): connections to the server and its team
// project collections, answered from the stand-in's store (Store.cs).
using System;
using System.Linq;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public static class TfsConfigurationServerFactory
    {
        public static TfsConfigurationServer GetConfigurationServer(Uri uri)
        {
            return new TfsConfigurationServer(uri);
        }
    }

    public class TfsConfigurationServer
    {
        public TfsConfigurationServer(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        public void EnsureAuthenticated()
        {
            // Authenticates nothing here: it only reads the store, which throws when
            // TFS_STANDIN_STORE is unset, whereas TFS's EnsureAuthenticated authenticates the user
            // against the server.
            TfsStandInStore.Read();
        }

        public T GetService<T>()
        {
            // Any service other than ITeamProjectCollectionService comes back as default(T), which
            // is null for a reference type, whereas TFS offers many more services.
            return typeof(T) == typeof(ITeamProjectCollectionService) ? (T)(object)new TeamProjectCollectionService() : default(T);
        }

        public TfsTeamProjectCollection GetTeamProjectCollection(Guid collectionId)
        {
            var collection = new TeamProjectCollectionService().GetCollection(collectionId);
            return new TfsTeamProjectCollection(new Uri(Uri.AbsoluteUri.TrimEnd('/') + "/" + collection.Name), collection.Id);
        }
    }

    public static class TfsTeamProjectCollectionFactory
    {
        /// <summary>
        /// The collection is the last segment of its URL, for example http://localhost:8080/tfs/DefaultCollection.
        /// </summary>
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri)
        {
            var name = uri.Segments.Last().Trim('/');
            var collection = new TeamProjectCollectionService().GetCollections().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (collection == null)
            {
                throw new ArgumentException("No team project collection at " + uri);
            }
            return new TfsTeamProjectCollection(uri, collection.Id);
        }
    }

    public class TfsTeamProjectCollection : IDisposable
    {
        internal TfsTeamProjectCollection(Uri uri, Guid instanceId)
        {
            Uri = uri;
            InstanceId = instanceId;
        }

        public Uri Uri { get; private set; }

        public Guid InstanceId { get; private set; }

        public void EnsureAuthenticated()
        {
            TfsStandInStore.Read();
        }

        public T GetService<T>()
        {
            object service = null;
            if (typeof(T) == typeof(VersionControlServer))
            {
                service = new VersionControlServer(InstanceId);
            }
            else if (typeof(T) == typeof(ITeamFoundationRegistry))
            {
                service = new TeamFoundationRegistry(InstanceId);
            }
            else if (typeof(T) == typeof(IEventService))
            {
                service = new EventService(InstanceId);
            }
            else if (typeof(T) == typeof(TswaClientHyperlinkService))
            {
                service = new TswaClientHyperlinkService(Uri);
            }
            return (T)service;
        }

        /// <summary>
        /// The body is empty in this stub: there is no connection to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The web access pages of a collection's changesets and work items.
    /// </summary>
    public class TswaClientHyperlinkService
    {
        private readonly string _collectionUrl;

        internal TswaClientHyperlinkService(Uri collectionUri)
        {
            _collectionUrl = collectionUri.AbsoluteUri.TrimEnd('/');
        }

        public Uri GetChangesetDetailsUrl(int changesetId)
        {
            return new Uri(_collectionUrl + "/_versionControl/changeset/" + changesetId);
        }

        public Uri GetWorkItemEditorUrl(int workItemId)
        {
            return new Uri(_collectionUrl + "/_workitems/edit/" + workItemId);
        }
    }
}
