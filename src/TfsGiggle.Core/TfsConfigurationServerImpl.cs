/*
 * Adapts the TFS client's configuration server to ITfsConfigurationServer, exposing its URI as the
 * name and its collections by id.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;

namespace TfsGiggle.Core
{
    /// <summary>
    /// ITfsConfigurationServer over the TFS client's TfsConfigurationServer.
    /// </summary>
    class TfsConfigurationServerImpl : ITfsConfigurationServer
    {
        private readonly TfsConfigurationServer _tfsConfigurationServer;

        public TfsConfigurationServerImpl(TfsConfigurationServer tfsConfigurationServer)
        {
            _tfsConfigurationServer = tfsConfigurationServer;
        }

        public string Name
        {
            get { return _tfsConfigurationServer.Uri.ToString(); }
        }

        public IDictionary<string, ITfsTeamProjectCollection> TeamProjectCollections
        {
            get
            {
                // Authenticates and asks the server again on every read, so each access returns a
                // new dictionary with the current collections.
                _tfsConfigurationServer.EnsureAuthenticated();
                return _tfsConfigurationServer.GetService<ITeamProjectCollectionService>().GetCollections()
                    .ToDictionary(c => c.Id.ToString(), c => (ITfsTeamProjectCollection)new TfsTeamProjectCollectionImpl(_tfsConfigurationServer, c.Id));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
