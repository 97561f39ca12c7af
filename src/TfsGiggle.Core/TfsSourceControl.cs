/*
 * Holds the team project collections of one TFS server in a lazy singleton and hands out a
 * collection's version control by collection id. Open must run first: until then the collection
 * map is empty and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The team project collections of the TFS server and their version control.
    /// </summary>
    public sealed class TfsSourceControl
    {
        private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));
        private static readonly Lazy<TfsSourceControl> _instance = new Lazy<TfsSourceControl>(() => new TfsSourceControl());
        /// <summary>
        /// Replaced whole by Open and never changed in place.
        /// </summary>
        private IDictionary<string, ITfsTeamProjectCollection> _collections = new Dictionary<string, ITfsTeamProjectCollection>();

        private TfsSourceControl()
        {
        }

        public static TfsSourceControl Instance
        {
            get { return _instance.Value; }
        }

        public void Open(ITfsConfigurationServer tfsConfigurationServer)
        {
            if (tfsConfigurationServer == null)
            {
                throw new ArgumentNullException("tfsConfigurationServer");
            }

            _logger.Trace("tfsUri:{0}", tfsConfigurationServer.Name);
            // The collections are read once here; collections added to TFS later stay unknown
            // until Open runs again.
            _collections = tfsConfigurationServer.TeamProjectCollections;
            _logger.Trace("exit. {0} team project collections", _collections.Count);
        }

        /// <summary>
        /// The collection's version control, null while TFS can't be reached or the collection is unknown.
        /// </summary>
        public IVersionControlServer GetVersionControlServer(string teamProjectCollectionId)
        {
            _logger.Trace("teamProjectCollectionId:{0}", teamProjectCollectionId);
            ITfsTeamProjectCollection collection;
            // The null check comes first because a dictionary's TryGetValue throws on a null key.
            if (teamProjectCollectionId == null || !_collections.TryGetValue(teamProjectCollectionId, out collection))
            {
                _logger.Warn("Unknown team project collection:{0}", teamProjectCollectionId);
                return null;
            }

            try
            {
                collection.EnsureAuthenticated();
                // If the collection is not an IServiceProvider, the cast throws inside the try,
                // and the method returns null as for any other failure.
                return (IVersionControlServer)((IServiceProvider)collection).GetService(typeof(IVersionControlServer));
            }
            catch (Exception ex)
            {
                _logger.Warn("Tfs can't be reached: {0}", ex.Message);
                return null;
            }
        }
    }
}
