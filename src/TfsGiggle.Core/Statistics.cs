/*
 * Keeps named counters and a short list of recent searches in one lazy singleton. Each Counter
 * registers itself with the instance, and every change goes through Change. Change updates the
 * value and, once Open has set a file, rewrites that file with all counters as "Name=value" lines.
 * Open loads the saved values, and ToString reports both the counters and the searches. One lock,
 * on the counter list, guards the counters, the file and the search queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The engine's counters, kept in a file under the directory given to Open so that they survive a restart, and
    /// this run's most recent searches.
    /// </summary>
    public sealed class Statistics
    {
        /// <summary>
        /// Queue length beyond which the oldest search is dropped.
        /// </summary>
        private const int NumberOfRecentSearches = 10;
        /// <summary>
        /// Lazy's default mode builds the instance once, even when threads race for it.
        /// </summary>
        private static readonly Lazy<Statistics> _instance = new Lazy<Statistics>(() => new Statistics());
        private readonly List<Counter> _counters = new List<Counter>();
        private readonly Queue<string> _recentSearches = new Queue<string>();
        /// <summary>
        /// Null until Open, so counter changes made before then stay in memory only.
        /// </summary>
        private string _file;

        private Statistics()
        {
            NumberOfDocuments = new Counter(this, "NumberOfDocuments");
            NumberOfFilesAdded = new Counter(this, "NumberOfFilesAdded");
            NumberOfFilesDeleted = new Counter(this, "NumberOfFilesDeleted");
            NumberOfSearchesPerformed = new Counter(this, "NumberOfSearchesPerformed");
            TotalSearchTimeInTicks = new Counter(this, "TotalSearchTimeInTicks");
            NumberOfChangesetsExpanded = new Counter(this, "NumberOfChangesetsExpanded");
            JobsRunning = new Counter(this, "JobsRunning");
            JobsError = new Counter(this, "JobsError");
            JobsSuccess = new Counter(this, "JobsSuccess");
            JobsWaiting = new Counter(this, "JobsWaiting");
            // Counters join the list in this order, which sets the order of lines in the file and
            // in ToString.
            SessionMostRecentSearches = new RecentSearches(this);
        }

        public static Statistics Instance
        {
            get { return _instance.Value; }
        }

        public Counter NumberOfDocuments { get; private set; }
        public Counter NumberOfFilesAdded { get; private set; }
        public Counter NumberOfFilesDeleted { get; private set; }
        public Counter NumberOfSearchesPerformed { get; private set; }
        public Counter TotalSearchTimeInTicks { get; private set; }
        public Counter NumberOfChangesetsExpanded { get; private set; }
        public Counter JobsRunning { get; private set; }
        public Counter JobsError { get; private set; }
        public Counter JobsSuccess { get; private set; }
        public Counter JobsWaiting { get; private set; }
        public RecentSearches SessionMostRecentSearches { get; private set; }

        public void Open(string directory)
        {
            Directory.CreateDirectory(directory);
            lock (_counters)
            {
                _file = Path.Combine(directory, "Statistics.txt");
                if (File.Exists(_file))
                {
                    // Lines with an unknown name, or with other than exactly one '=', are skipped.
                    // A known name with a non-numeric value makes long.Parse throw out of Open.
                    // Values loaded here replace any counts made before Open.
                    foreach (var line in File.ReadAllLines(_file))
                    {
                        var parts = line.Split('=');
                        var counter = _counters.Find(c => c.Name == parts[0]);
                        if (counter != null && parts.Length == 2)
                        {
                            counter.Value = long.Parse(parts[1]);
                        }
                    }
                }
            }
        }

        private void Change(Counter counter, Func<long, long> change)
        {
            lock (_counters)
            {
                counter.Value = change(counter.Value);
                if (_file != null)
                {
                    // The whole file is rewritten on every change. For example, after Add(5) on
                    // NumberOfFilesAdded at 10, its line becomes "NumberOfFilesAdded=15" and every
                    // other counter is written again.
                    File.WriteAllLines(_file, _counters.Select(c => c.Name + "=" + c.Value));
                }
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            lock (_counters)
            {
                _counters.ForEach(c => text.AppendFormat("{0}: {1}", c.Name, c.Value).AppendLine());
                text.AppendLine("SessionMostRecentSearches:");
                foreach (var search in _recentSearches)
                {
                    text.Append("  ").AppendLine(search);
                }
            }
            return text.ToString();
        }

        public sealed class Counter
        {
            private readonly Statistics _statistics;

            internal Counter(Statistics statistics, string name)
            {
                _statistics = statistics;
                Name = name;
                statistics._counters.Add(this);
            }

            public string Name { get; private set; }

            public long Value { get; internal set; }

            public void Add(long value)
            {
                // Runs under the shared lock, so concurrent Adds don't lose increments.
                _statistics.Change(this, current => current + value);
            }

            public void Set(long value)
            {
                _statistics.Change(this, current => value);
            }
        }

        public sealed class RecentSearches
        {
            private readonly Statistics _statistics;

            internal RecentSearches(Statistics statistics)
            {
                _statistics = statistics;
            }

            /// <summary>
            /// Keeps the last 10 queries of this run; the 11th Add drops the oldest. They are never
            /// written to the file.
            /// </summary>
            public void Add(string query)
            {
                // Shares the counters' lock, so ToString sees a consistent queue.
                lock (_statistics._counters)
                {
                    _statistics._recentSearches.Enqueue(query);
                    if (_statistics._recentSearches.Count > NumberOfRecentSearches)
                    {
                        _statistics._recentSearches.Dequeue();
                    }
                }
            }
        }
    }
}
