using System.Collections.Generic;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The TFS server the engine indexes.
    /// </summary>
    public interface ITfsConfigurationServer
    {
        string Name { get; }

        /// <summary>
        /// The server's team project collections by their id.
        /// </summary>
        IDictionary<string, ITfsTeamProjectCollection> TeamProjectCollections { get; }
    }
}
