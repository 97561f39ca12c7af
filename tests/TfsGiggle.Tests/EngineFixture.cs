using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Isam.Esent.Collections.Generic;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using TfsGiggle.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TfsGiggle.Tests
{
    /// <summary>
    /// One engine for all the tests, as the service joins it: JobManager.Instance opened on a data directory, over
    /// the TFS stand-in's store with one collection. Before it opens, a Waiting job is left in its job store.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        public static readonly Uri TfsUrl = new Uri("http://localhost:8080/tfs");
        public const string LeftoverPath = "$/Restart/Leftover.cs";
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public EngineFixture()
        {
            // A new GUID per run keeps each run's store and index apart from any earlier run.
            Directory = Path.Combine(Path.GetTempPath(), "TfsGiggle.Tests." + Guid.NewGuid().ToString("N"));
            // Must come before any store access, since the store throws when this variable is
            // unset.
            Environment.SetEnvironmentVariable(TfsStandInStore.DirectoryVariable, Path.Combine(Directory, "Tfs"));
            // The directory is new, so this creates the collection rather than finding an existing
            // one.
            CollectionId = TfsStandInStore.CreateCollection("DefaultCollection").ToString();

            // No event subscription exists yet in the new store, so this checkin notifies no one.
            var changesetId = Checkin("dave", "left behind", new WorkItemData[0], Change(ChangeType.Add, LeftoverPath, "leftover pudding"));
            // Disposing the dictionary at the end of the using flushes it to disk before Open
            // reads the same Data/Jobs folder.
            using (var jobs = new PersistentDictionary<string, Job>(Path.Combine(Directory, "Data", "Jobs")))
            {
                var job = new Job(CollectionId, changesetId);
                jobs[job.ID] = job;
            }

            JobManager.Instance.Open(Path.Combine(Directory, "Data"), TfsConfigurationServerFactoryImpl.GetConfigurationServer(TfsUrl), _tokenSource.Token);
        }

        public string Directory { get; private set; }

        public string CollectionId { get; private set; }

        public static ChangeData Change(ChangeType changeType, string path, string content)
        {
            return new ChangeData { ChangeType = changeType, ServerItem = path, Content = content };
        }

        /// <summary>
        /// Always checks into DefaultCollection, the collection the constructor creates.
        /// </summary>
        public static int Checkin(string committer, string comment, WorkItemData[] workItems, params ChangeData[] changes)
        {
            return TfsStandInStore.Checkin("DefaultCollection", committer, comment, workItems, changes);
        }

        /// <summary>
        /// Checks the changeset in and queues it as AddChangeset does.
        /// </summary>
        public int CheckinAndQueue(string committer, string comment, WorkItemData[] workItems, params ChangeData[] changes)
        {
            // The checkin comes first so that the changeset exists before its job is queued.
            var changesetId = Checkin(committer, comment, workItems, changes);
            JobManager.Instance.AddJob(CollectionId, changesetId);
            return changesetId;
        }

        public static QueryResultDTO WaitForQuery(Func<string, QueryResultDTO> query, string userQuery, Func<QueryResultDTO, bool> done)
        {
            var result = query(userQuery);
            // Polls at most 300 more times, 100 ms apart, so it gives up after about 30 seconds
            // plus the time the queries take.
            for (var i = 0; i < 300 && !done(result); i++)
            {
                Thread.Sleep(100);
                result = query(userQuery);
            }
            Assert.True(done(result), "timed out waiting for the query " + userQuery);
            return result;
        }

        public static bool Finds(QueryResultDTO result, string path)
        {
            return result.Files.Any(f => f.Name == path);
        }

        /// <summary>
        /// The Lucene id of the file's document, by listing the index as the console does.
        /// </summary>
        public static int DocumentId(Func<int, QueryResultDTO> getDocument, string path)
        {
            // Tries ids 0 to 999 in turn and takes the first whose first file has this exact name;
            // First throws when none of them matches.
            return Enumerable.Range(0, 1000).First(i => { var d = getDocument(i); return d != null && d.Files[0].Name == path; });
        }

        public void Dispose()
        {
            // Cancels the token that was passed to Open, then disposes the shared manager.
            _tokenSource.Cancel();
            JobManager.Instance.Dispose();
        }
    }

    /// <summary>
    /// Test classes that carry [Collection("Engine")] share this single fixture, which matches the
    /// single shared JobManager.Instance.
    /// </summary>
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
