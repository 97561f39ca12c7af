/*
 * Turns Lucene hit documents into the search result DTO and times that conversion.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lucene.Net.Documents;

namespace TfsGiggle.Core
{
    internal static class QueryResult
    {
        /// <summary>
        /// One file a document, and the distinct changesets and work items of all the documents.
        /// </summary>
        internal static QueryResultDTO GetQueryResultDTO(IEnumerable<Document> documents)
        {
            var stopwatch = Stopwatch.StartNew();
            var files = new List<TfsGiggleFile>();
            var changesets = new List<TfsGiggleChangeset>();
            var workitems = new List<TfsGiggleWorkitem>();
            foreach (var document in documents)
            {
                var key = document.Get(SourceControlDocument.FieldNames.DocumentKey);
                // The key combines the collection id and the file's path, which IndexModel splits
                // apart again.
                var teamProjectCollectionId = IndexModel.GetTeamProjectCollectionIdFromDocumentKey(key);
                // SourceControlDocument adds one id, committer and comment for each changeset in
                // the same order, so index i of these three arrays describes one changeset. Work
                // item ids and titles line up the same way.
                var changesetIds = document.GetValues(SourceControlDocument.FieldNames.ChangesetId);
                var committers = document.GetValues(SourceControlDocument.FieldNames.ChangesetCommitter);
                var comments = document.GetValues(SourceControlDocument.FieldNames.ChangesetComment);
                var workitemIds = document.GetValues(SourceControlDocument.FieldNames.WorkitemId);
                var titles = document.GetValues(SourceControlDocument.FieldNames.WorkitemTitle);

                files.Add(new TfsGiggleFile
                {
                    TeamProjectCollectionId = teamProjectCollectionId,
                    Name = IndexModel.GetPathFromDocumentKey(key),
                    NumberOfChangesets = changesetIds.Length,
                    NumberOfWorkitems = workitemIds.Distinct().Count()
                });
                for (var i = 0; i < changesetIds.Length; i++)
                {
                    // The ids parse because SourceControlDocument stored them from integers.
                    changesets.Add(new TfsGiggleChangeset { TeamProjectCollectionId = teamProjectCollectionId, Id = int.Parse(changesetIds[i]), Committer = committers[i], Comment = comments[i] });
                }
                for (var i = 0; i < workitemIds.Length; i++)
                {
                    workitems.Add(new TfsGiggleWorkitem { TeamProjectCollectionId = teamProjectCollectionId, Id = int.Parse(workitemIds[i]), Title = titles[i] });
                }
            }

            // The time covers only building the DTO, not the search that found the documents.
            stopwatch.Stop();
            return new QueryResultDTO
            {
                Files = files.ToArray(),
                Changesets = changesets.Distinct().ToArray(),
                Workitems = workitems.Distinct().ToArray(),
                GetQueryResultDTOProcessingTimeInTicks = stopwatch.Elapsed.Ticks
            };
        }
    }
}
