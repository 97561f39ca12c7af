/*
 * Publishes index and search timing events through .NET EventSource under the name "TfsGiggle".
 * Callers use the static EventWrite methods, which forward to one shared provider instance whose
 * private methods write events 1 to 3.
 */
using System.Diagnostics.Tracing;

namespace ETW
{
    /// <summary>
    /// The engine's event provider: index and search timings, in Stopwatch ticks.
    /// </summary>
    [EventSource(Name = "TfsGiggle")]
    public sealed class TfsGiggleProvider : EventSource
    {
        /// <summary>
        /// EventSource expects a single instance per source name, so every write goes through this
        /// one.
        /// </summary>
        private static readonly TfsGiggleProvider _log = new TfsGiggleProvider();

        public static void EventWriteIndexExistsEvent(string teamProjectCollectionId, string path, long ticks)
        {
            _log.IndexExists(teamProjectCollectionId, path, ticks);
        }

        public static void EventWriteIndexAddEvent(string teamProjectCollectionId, string path, long ticks)
        {
            _log.IndexAdd(teamProjectCollectionId, path, ticks);
        }

        public static void EventWriteSearchQueryEvent(string query, long ticks)
        {
            _log.SearchQuery(query, ticks);
        }

        /// <summary>
        /// EventSource requires the id in each Event attribute to match the id its method passes to
        /// WriteEvent.
        /// </summary>
        [Event(1)]
        private void IndexExists(string teamProjectCollectionId, string path, long ticks)
        {
            WriteEvent(1, teamProjectCollectionId, path, ticks);
        }

        [Event(2)]
        private void IndexAdd(string teamProjectCollectionId, string path, long ticks)
        {
            WriteEvent(2, teamProjectCollectionId, path, ticks);
        }

        [Event(3)]
        private void SearchQuery(string query, long ticks)
        {
            WriteEvent(3, query, ticks);
        }
    }
}
