/*
 * Tests run the shared index model through JobManager.Instance against changesets checked in by
 * the engine fixture. They cover finding a file by its contents and by changeset and work-item
 * metadata, editing and deleting files, and the error results for bad queries. They also check
 * that reads stay error-free while commits happen, and that a path that is a plain file is refused
 * when the index is opened. Each test sets up its checkins and then waits on a query before
 * asserting.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using TfsGiggle.Core;
using Xunit;
using static TfsGiggle.Tests.EngineFixture;

namespace TfsGiggle.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same collection one after another, so these tests and the
    /// other Engine classes never touch the shared engine at the same time.
    /// </summary>
    [Collection("Engine")]
    public class IndexModelTests
    {
        private readonly EngineFixture _engine;

        public IndexModelTests(EngineFixture engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Read through the singleton on every access, so each test sees the same live model the
        /// job manager writes into.
        /// </summary>
        private static IndexModel Index
        {
            get { return JobManager.Instance.IndexModel; }
        }

        [Fact]
        public void AddedFileIsFoundByContentsChangesetAndWorkitem()
        {
            const string path = "$/Kitchen/Waffle.cs";
            var changesetId = _engine.CheckinAndQueue("Alice", "Waffle maker arrives", new[] { new WorkItemData { Id = 4711, Title = "Breakfast is late" } },
                Change(ChangeType.Add, path, "public class Waffle { void CrispyBatter() {} }"));

            // The lowercase query must match the mixed-case identifier "CrispyBatter", so the test
            // relies on case-insensitive matching of file contents.
            var result = WaitForQuery(Index.Query, "crispybatter", r => Finds(r, path));
            Assert.Contains(result.Changesets, c => c.Id == changesetId && c.Committer == "Alice" && c.Comment == "Waffle maker arrives" && c.TeamProjectCollectionId == _engine.CollectionId);
            Assert.Contains(result.Workitems, w => w.Id == 4711 && w.Title == "Breakfast is late");
            Assert.Equal(ErrorType.None, result.Error);

            // The commit comment, the committer, the changeset id, the work item id and the work
            // item title must each find the file on their own.
            foreach (var query in new[] { "arrives", "alice", changesetId.ToString(), "4711", "breakfast" })
            {
                Assert.True(Finds(Index.Query(query), path), query);
            }
        }

        [Fact]
        public void EditReplacesTheDocumentAndDeleteLeavesOnlyLiveDocumentsListed()
        {
            const string path = "$/Kitchen/Pan.cs";
            const string keep = "$/Kitchen/Pot.cs";
            // Pot.cs is added alongside as a control file that later edits and deletes must leave
            // searchable and listed.
            var first = _engine.CheckinAndQueue("bob", "pans", new WorkItemData[0], Change(ChangeType.Add, path, "flat alphapan"), Change(ChangeType.Add, keep, "deep pot"));
            WaitForQuery(Index.Query, "alphapan", r => Finds(r, path));

            var second = _engine.CheckinAndQueue("bob", "pans again", new WorkItemData[0], Change(ChangeType.Edit, path, "round omegapan"));
            var edited = WaitForQuery(Index.Query, "omegapan", r => Finds(r, path));
            // An edit must replace the document: one file hit whose NumberOfChangesets is 2 (the
            // add plus the edit), carrying both changeset ids.
            Assert.Single(edited.Files);
            Assert.Equal(2, edited.Files[0].NumberOfChangesets);
            Assert.Equal(new[] { first, second }, edited.Changesets.Select(c => c.Id).OrderBy(i => i));
            // The old content must be gone from the index, not kept beside the new text.
            Assert.False(Finds(Index.Query("alphapan"), path));

            const string added = "$/Kitchen/Lid.cs";
            // A delete and an add in one changeset, so the listing below must drop one name and
            // gain another.
            _engine.CheckinAndQueue("bob", "no pans", new WorkItemData[0], Change(ChangeType.Delete, path, null), Change(ChangeType.Add, added, "glass lid"));
            WaitForQuery(Index.Query, "omegapan", r => !Finds(r, path));
            Assert.True(Finds(Index.Query("pot"), keep));

            // As the console's status: lists the index: ids 0 .. NumberOfDocuments-1 are exactly the live files.
            var listed = Enumerable.Range(0, Index.NumberOfDocuments).Select(Index.GetDocument).ToList();
            // A null here would mean a gap left by the deleted document inside the 0 ..
            // NumberOfDocuments-1 range.
            Assert.DoesNotContain(listed, d => d == null);
            var names = listed.Select(d => d.Files[0].Name).ToList();
            // No file may be listed twice, for example once for its first add and once for its
            // edit.
            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.Contains(keep, names);
            Assert.Contains(added, names);
            Assert.DoesNotContain(path, names);
        }

        [Fact]
        public void BlankInvalidAndUnparsableQueriesComeBackWithTheirError()
        {
            // A whitespace-only query is refused before any search, with this exact message.
            Assert.Equal("userQuery is null or whitespace", Index.Query("  ").ErrorMessage);

            // Markup characters fail the input validation, which is reported as a message rather
            // than an exception.
            var invalid = Index.Query("waffle<script>");
            Assert.Contains("did not pass the validation pattern", invalid.ErrorMessage);

            // The unbalanced parenthesis reaches the query parser and comes back as
            // LuceneParseException with an empty file list.
            var unparsable = Index.Query("waffle AND (");
            Assert.Equal(ErrorType.LuceneParseException, unparsable.Error);
            Assert.Empty(unparsable.Files);
        }

        [Fact]
        public void QueriesAndListingWhileChangesetsAreCommittedDoNotFail()
        {
            var failures = new ConcurrentQueue<string>();
            var done = new ManualResetEventSlim();
            // Queries and reads of document 0 in a loop until the writer loop ends; every error
            // result or exception is recorded rather than thrown, since an exception on this
            // thread would not fail the test.
            var reader = new Thread(() =>
            {
                while (!done.IsSet)
                {
                    try
                    {
                        var result = Index.Query("stirred OR pot");
                        if (result.Error != ErrorType.None)
                        {
                            failures.Enqueue(result.ErrorMessage);
                        }
                        Index.GetDocument(0);
                    }
                    catch (Exception ex)
                    {
                        failures.Enqueue(ex.ToString());
                    }
                }
            });
            reader.Start();
            // Each of the eight commits waits until it can be found before the next one starts, so
            // the reader overlaps many separate index updates.
            for (var i = 0; i < 8; i++)
            {
                var path = "$/Stir/Spoon" + i + ".cs";
                _engine.CheckinAndQueue("hal", "stir", new WorkItemData[0], Change(ChangeType.Add, path, "stirred" + i));
                WaitForQuery(Index.Query, "stirred" + i, r => Finds(r, path));
            }
            done.Set();
            // Join makes sure the reader has stopped adding failures before the queue is checked.
            reader.Join();
            Assert.Empty(failures);
        }

        [Fact]
        public void IndexThatCannotBeOpenedThrowsInsteadOfOpeningHalfway()
        {
            // A regular file is created where the index directory is expected.
            var notADirectory = Path.Combine(_engine.Directory, "NotAnIndex");
            File.WriteAllText(notADirectory, "crumbs");
            var constructor = typeof(IndexModel).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();

            // The non-public constructor is called through reflection, which wraps whatever it
            // throws in TargetInvocationException; the inner exception must be an IOException.
            var thrown = Assert.Throws<TargetInvocationException>(() => constructor.Invoke(new object[] { notADirectory, new MultiLanguageAnalyzer(), TfsConfigurationServerFactoryImpl.GetConfigurationServer(TfsUrl), CancellationToken.None }));
            Assert.IsAssignableFrom<IOException>(thrown.InnerException);
        }
    }
}
