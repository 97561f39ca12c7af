/*
 * Builds the Lucene document for one file from TFS: its contents, check-in date and full history.
 * Stored fields come back in search results, where QueryResult reads the history fields as
 * parallel arrays.
 */
using System.IO;
using Lucene.Net.Documents;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace TfsGiggle.Core
{
    /// <summary>
    /// One Lucene document a file: its key, contents, last change date, and for every changeset in its history the
    /// id, committer and comment, and the id and title of each linked work item, stored in matching order.
    /// </summary>
    internal static class SourceControlDocument
    {
        internal static class FieldNames
        {
            internal const string DocumentKey = "DocumentKey";
            internal const string Contents = "Contents";
            internal const string Modified = "Modified";
            internal const string ChangesetId = "ChangesetId";
            internal const string ChangesetCommitter = "ChangesetCommitter";
            internal const string ChangesetComment = "ChangesetComment";
            internal const string WorkitemId = "WorkitemId";
            internal const string WorkitemTitle = "WorkitemTitle";
        }

        internal static Document Document(Item item, string teamProjectCollectionId, string path)
        {
            var document = new Document();
            // StringField keeps the key as one untokenized term, so the document can be found by
            // its exact key.
            document.Add(new StringField(FieldNames.DocumentKey, IndexModel.GetDocumentKey(teamProjectCollectionId, path), Field.Store.YES));
            // The whole file is downloaded and read into memory as text.
            using (var reader = new StreamReader(item.DownloadFile()))
            {
                // Indexed for search but not stored, so results never carry file contents.
                document.Add(new TextField(FieldNames.Contents, reader.ReadToEnd(), Field.Store.NO));
            }
            // Second resolution gives "yyyyMMddHHmmss", which sorts as text in time order.
            document.Add(new StringField(FieldNames.Modified, DateTools.DateToString(item.CheckinDate, DateResolution.SECOND), Field.Store.YES));

            // RecursionType.None asks for the history of this one path alone.
            foreach (var changeset in item.VersionControlServer.QueryHistory(path, RecursionType.None))
            {
                document.Add(new StringField(FieldNames.ChangesetId, changeset.ChangesetId.ToString(), Field.Store.YES));
                // The empty-string fallback keeps one value per changeset in each field, so the
                // stored arrays stay aligned.
                document.Add(new TextField(FieldNames.ChangesetCommitter, changeset.Committer ?? string.Empty, Field.Store.YES));
                document.Add(new TextField(FieldNames.ChangesetComment, changeset.Comment ?? string.Empty, Field.Store.YES));
                foreach (var workItem in changeset.WorkItems)
                {
                    document.Add(new StringField(FieldNames.WorkitemId, workItem.Id.ToString(), Field.Store.YES));
                    document.Add(new TextField(FieldNames.WorkitemTitle, workItem.Title ?? string.Empty, Field.Store.YES));
                }
            }
            return document;
        }
    }
}
