// Stand-in for TFS's Microsoft.TeamFoundation.VersionControl.Client and WorkItemTracking.Client: changesets, items
// and history, answered from the changesets in the stand-in's store (Store.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// Only None, Add, Edit and Delete are defined, whereas TFS's ChangeType has more flags, such
    /// as Rename, Branch and Merge.
    /// </summary>
    [Flags]
    public enum ChangeType
    {
        None = 1,
        Add = 2,
        Edit = 4,
        Delete = 32
    }

    public enum ItemType
    {
        Any,
        Folder,
        File
    }

    public enum RecursionType
    {
        None,
        OneLevel,
        Full
    }

    public class VersionControlServer
    {
        private readonly Guid _collectionId;

        internal VersionControlServer(Guid collectionId)
        {
            _collectionId = collectionId;
        }

        private IEnumerable<ChangesetData> Changesets()
        {
            return TfsStandInStore.Read().Changesets.Where(c => c.CollectionId == _collectionId).OrderByDescending(c => c.Number);
        }

        public Changeset GetChangeset(int changesetId, bool includeChanges, bool includeDownloadInfo)
        {
            var data = Changesets().FirstOrDefault(c => c.Number == changesetId);
            if (data == null)
            {
                throw new ArgumentException("No changeset " + changesetId);
            }
            return new Changeset(this, data, includeChanges);
        }

        public bool ServerItemExists(string path, ItemType itemType)
        {
            // The item type is ignored and only file paths are stored, so a folder never exists
            // here, unlike in TFS.
            return GetItem(path) != null;
        }

        /// <summary>
        /// The latest version of a file, null when it was never added or has been deleted.
        /// </summary>
        public Item GetItem(string path)
        {
            // A missing or deleted file gives null in this stub, whereas TFS's GetItem throws.
            var latest = Changesets().SelectMany(c => c.Changes.Where(p => IsPath(p, path)).Select(p => new { Changeset = c, Change = p })).FirstOrDefault();
            return latest == null || latest.Change.ChangeType == ChangeType.Delete ? null : new Item(this, latest.Changeset, latest.Change);
        }

        /// <summary>
        /// The changesets that changed the path, latest first, with their work items.
        /// </summary>
        public IEnumerable<Changeset> QueryHistory(string path, RecursionType recursion)
        {
            // The recursion is ignored and only the exact path matches, so a folder's history is
            // empty here, whereas TFS returns the changesets beneath the folder.
            return Changesets().Where(c => c.Changes.Any(p => IsPath(p, path))).Select(c => new Changeset(this, c, false)).ToList();
        }

        private static bool IsPath(ChangeData change, string path)
        {
            return string.Equals(change.ServerItem, path, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Changeset
    {
        internal Changeset(VersionControlServer server, ChangesetData data, bool includeChanges)
        {
            ChangesetId = data.Number;
            Committer = data.Committer;
            Comment = data.Comment;
            WorkItems = data.WorkItems.Select(w => new WorkItem { Id = w.Id, Title = w.Title }).ToArray();
            Changes = includeChanges ? data.Changes.Select(c => new Change { ChangeType = c.ChangeType, Item = new Item(server, data, c) }).ToArray() : new Change[0];
        }

        public int ChangesetId { get; private set; }

        public string Committer { get; private set; }

        public string Comment { get; private set; }

        public Change[] Changes { get; private set; }

        public WorkItem[] WorkItems { get; private set; }
    }

    public class Change
    {
        public ChangeType ChangeType { get; internal set; }

        public Item Item { get; internal set; }
    }

    public class Item
    {
        private readonly string _content;

        internal Item(VersionControlServer server, ChangesetData changeset, ChangeData change)
        {
            VersionControlServer = server;
            ServerItem = change.ServerItem;
            ChangesetId = changeset.Number;
            CheckinDate = changeset.Date;
            _content = change.Content ?? string.Empty;
        }

        public VersionControlServer VersionControlServer { get; private set; }

        public string ServerItem { get; private set; }

        public int ChangesetId { get; private set; }

        public DateTime CheckinDate { get; private set; }

        public Stream DownloadFile()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(_content));
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItem
    {
        public int Id { get; internal set; }

        public string Title { get; internal set; }
    }
}
