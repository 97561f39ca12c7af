/*
 * Adapts the TFS client's VersionControlServer to IVersionControlServer. Existence checks and item
 * lookups pass straight through. GetChangeset copies each change's type and item into small
 * private classes, so callers see only the IChange and IChangeset interfaces.
 */
using System.Linq;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
    /// <summary>
    /// IVersionControlServer over the TFS client's VersionControlServer.
    /// </summary>
    class VersionControlServerImpl : IVersionControlServer
    {
        private readonly VersionControlServer _versionControlServer;

        public VersionControlServerImpl(VersionControlServer versionControlServer)
        {
            _versionControlServer = versionControlServer;
        }

        public bool ServerItemExists(string path, ItemType itemType)
        {
            return _versionControlServer.ServerItemExists(path, itemType);
        }

        public Item GetItem(string path)
        {
            return _versionControlServer.GetItem(path);
        }

        public IChangeset GetChangeset(int changesetId, bool includeChanges, bool includeDownloadInfo)
        {
            var changeset = _versionControlServer.GetChangeset(changesetId, includeChanges, includeDownloadInfo);
            // ToArray builds the copies now, so the result holds its changes as an array rather
            // than as a deferred query over the TFS changeset.
            return new ChangesetImpl { Changes = changeset.Changes.Select(c => (IChange)new ChangeImpl { ChangeType = c.ChangeType, Item = c.Item }).ToArray() };
        }

        private sealed class ChangesetImpl : IChangeset
        {
            public IChange[] Changes { get; set; }
        }

        private sealed class ChangeImpl : IChange
        {
            public ChangeType ChangeType { get; set; }

            public Item Item { get; set; }
        }
    }
}
