/*
 * Wraps a team project collection, looked up by GUID on a configuration server at construction, to
 * provide authentication, disposal and version-control lookup through IServiceProvider.
 */
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
    class TfsTeamProjectCollectionImpl : ITfsTeamProjectCollection, IDisposable, IServiceProvider
    {
        private TfsTeamProjectCollection _tfsTeamProjectCollection;

        public TfsTeamProjectCollectionImpl(TfsConfigurationServer tfsConfigurationServer, Guid guid)
        {
            _tfsTeamProjectCollection = tfsConfigurationServer.GetTeamProjectCollection(guid);
        }

        #region ITfsTeamProjectCollection implementation
        public void EnsureAuthenticated()
        {
            _tfsTeamProjectCollection.EnsureAuthenticated();
        }
        #endregion

        #region IDisposable Support
        private void Dispose(bool disposing)
        {
            // The null check and the reset below make a second Dispose call do nothing.
            if (disposing && _tfsTeamProjectCollection != null)
            {
                _tfsTeamProjectCollection.Dispose();
                _tfsTeamProjectCollection = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IServiceProvider implementation

        /// <summary>
        /// As an explicit interface implementation, this is only callable through an
        /// IServiceProvider reference.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(IVersionControlServer))
            {
                // Each request builds a new wrapper around the collection's VersionControlServer.
                return new VersionControlServerImpl(_tfsTeamProjectCollection.GetService<VersionControlServer>());
            }

            // Any other requested type throws, with the type's name as the message.
            throw new NotImplementedException(serviceType.ToString());
        }
        #endregion
    }
}
