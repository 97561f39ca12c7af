using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
    /// <summary>
    /// A collection's version control, as the index uses it.
    /// </summary>
    public interface IVersionControlServer
    {
        bool ServerItemExists(string path, ItemType itemType);

        Item GetItem(string path);

        IChangeset GetChangeset(int changesetId, bool includeChanges, bool includeDownloadInfo);
    }

    public interface IChangeset
    {
        IChange[] Changes { get; }
    }
}
