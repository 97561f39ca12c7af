using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
    /// <summary>
    /// One change of a changeset.
    /// </summary>
    public interface IChange
    {
        ChangeType ChangeType { get; }

        Item Item { get; }
    }
}
