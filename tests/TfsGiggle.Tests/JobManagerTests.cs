/*
 * Checks the job manager's bookkeeping: once a checked-in file is searchable, the statistics text
 * must show successful jobs and none waiting, and a job already left waiting must end up indexed.
 */
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using TfsGiggle.Core;
using Xunit;
using static TfsGiggle.Tests.EngineFixture;

namespace TfsGiggle.Tests
{
    [Collection("Engine")]
    public class JobManagerTests
    {
        private readonly EngineFixture _engine;

        public JobManagerTests(EngineFixture engine)
        {
            _engine = engine;
        }

        [Fact]
        public void IndexedChangesetsJobIsSuccessInTheStatistics()
        {
            const string path = "$/Jobs/Counted.cs";
            _engine.CheckinAndQueue("erin", "count me", new WorkItemData[0], Change(ChangeType.Add, path, "tallied"));
            WaitForQuery(JobManager.Instance.IndexModel.Query, "tallied", r => Finds(r, path));

            var statistics = JobManager.Instance.GetStatistics();
            // Pulls the digits after "JobsSuccess: " and requires a count above zero, with the
            // whole statistics text as the failure message.
            Assert.True(int.Parse(Regex.Match(statistics, @"JobsSuccess: (\d+)").Groups[1].Value) > 0, statistics);
            Assert.Contains("JobsWaiting: 0", statistics);
        }

        [Fact]
        public void WaitingJobLeftInTheStoreIsRunWhenOpened()
        {
            // No checkin happens here, so the document at LeftoverPath can only come from work set
            // up before the job manager opened.
            WaitForQuery(JobManager.Instance.IndexModel.Query, "pudding", r => Finds(r, LeftoverPath));
        }
    }
}
