namespace TfsGiggle.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using ETW;

    using Lucene.Net.Analysis;
    using Lucene.Net.Documents;
    using Lucene.Net.Index;
    using Lucene.Net.QueryParsers.Classic;
    using Lucene.Net.Search;
    using Lucene.Net.Store;
    using Lucene.Net.Util;
    using Lucene.Net.Analysis.Miscellaneous;
    using Microsoft.TeamFoundation.VersionControl.Client;
    using NLog;
    
    using Directory = System.IO.Directory;
    using FSDirectory = Lucene.Net.Store.FSDirectory;

    /// <summary>
    /// This class contains state, usually the resource(file)
    /// locations are specified when an instance of this class
    /// is created via its constructor.
    /// </summary>
    public sealed class IndexModel : IDisposable
    {
        /// <summary>
        /// IndexModel uses logger for logging it actions.
        /// </summary>
        private static LoggerWithEventId _logger =
            (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));

        /// <summary>
        /// An Analyzer is responsible for breaking down a TokenStream into Tokens. A TokenStream is an TokenStream enumerated into Tokens. The first Analyzer broke down a String into words, discarding punctuation, and normalizing letter case. More sophisticated Analyzers might use finite-state automata to convert numbers to a normal form (so that 1,000.00 is seen as the same as 1000.00), convert times and dates to a normal form, correct spelling errors, remove suffixes to conflate singular and plural, identify names and other phrases, tag words with parts of speech, expand or contract synonyms, etc. 
        /// </summary>
        private static Analyzer _analyzer;

        /// <summary>
        /// The IndexReader is an abstract class, providing an interface for accessing an index. Search of an index is done entirely through this abstract interface, so that any subclass which implements it is searchable. IndexReaders are thread safe.
        /// </summary>
        private static DirectoryReader _reader;

        /// <summary>An IndexSearcher implements search over a single IndexReader. Applications usually need only call the inherited search(Query,int) or search(Query,Filter,int) methods. For performance reasons it is recommended to open only one IndexSearcher and use it for all of your searches.</summary>
        private static IndexSearcher _searcher;

        /// <summary>
        /// The fields searched by the query parser
        /// </summary>
        private readonly string[] _fieldsToSearch;

        /// <summary>
        /// Location of where the Lucene.Index is persisted
        /// </summary>
        private readonly string _luceneDirectory;

        /// <summary>
        /// Compares the 'score' of a document against another document
        /// </summary>
        private static readonly ScoreDocComparer _scoreDocComparer = new ScoreDocComparer();

        /// <summary>
        /// Used for locking when updating the Lucene index, and by the queries that read the reader it swaps
        /// </summary>
        private static readonly object _writerLock = new object();

        /// <summary>
        /// CancellationToken for the indexing operations.
        /// </summary>
        private static CancellationToken _cancelToken;

        /// <summary>
        /// Initializes a new instance of the IndexModel class 
        /// </summary>
        /// <param name="luceneDirectory">
        /// The location of where the Lucene.Index is written
        /// </param>
        /// <param name="analyzer">The analyzer used for Lucene Analysis</param>
        /// <param name="tfsConfigurationServer">Connection to Tfs server</param>
        /// <param name="cancelToken">CancellationToken for IndexModel operations</param>
        internal IndexModel(string luceneDirectory, Analyzer analyzer, ITfsConfigurationServer tfsConfigurationServer, CancellationToken cancelToken)
        {
            // tfsConfigurationServer is dereferenced outside the try, so null throws here rather
            // than being logged.
            _logger.Trace("luceneDirectory:{0}, tfsUri:{1}", luceneDirectory, tfsConfigurationServer.Name);
            _luceneDirectory = luceneDirectory;
            // _analyzer, _reader, _searcher and _cancelToken are static. A second instance
            // replaces them for every existing instance, and disposing any instance closes the
            // shared reader and searcher.
            _analyzer = analyzer;

            // Set the cancellation token
            _cancelToken = cancelToken;

            // Unqualified query terms are matched against these fields.
            _fieldsToSearch = new[]
                                  {
                                      SourceControlDocument.FieldNames.ChangesetId,
                                      SourceControlDocument.FieldNames.WorkitemId,
                                      SourceControlDocument.FieldNames.ChangesetComment,
                                      SourceControlDocument.FieldNames.ChangesetCommitter,
                                      SourceControlDocument.FieldNames.WorkitemTitle,
                                      SourceControlDocument.FieldNames.Contents,
                                      SourceControlDocument.FieldNames.DocumentKey,
                                      SourceControlDocument.FieldNames.Modified
                                  };

            try
            {
                // Check for existence of luceneDirectory
                // First thing we do is check for locks and then if necessary clear them since: 
                //    1. The Directory must exist beforehand (and contain a valid Lucene Index)
                //    2. The Directory must not be locked (which happens if a process crashes while executing AddIndexDocument)
                var dirInfo = new DirectoryInfo(luceneDirectory);
                var lucDirectory = FSDirectory.Open(dirInfo);

                if (dirInfo.Exists == false)
                {
                    // destination directory must pre-exist, so lets create it
                    _logger.Info("Creating new LuceneDirectory at {0}", luceneDirectory);

                    // With OpenMode.CREATE an empty index is written, so DirectoryReader.Open
                    // below finds a segments file. GetIndexWriter opens with APPEND and relies on this.
                    var writer = new IndexWriter(lucDirectory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new LimitTokenCountAnalyzer(_analyzer, 10000)) { OpenMode = OpenMode.CREATE });
                    writer.Dispose();
                }
                
                // A lock left by a crashed writer makes GetIndexWriter return null forever. It is
                // cleared here before the reader opens.
                if (IndexWriter.IsLocked(lucDirectory))
                {
                    _logger.Warn("LuceneDirectory {0} is locked, unlocking", luceneDirectory);
                    IndexWriter.Unlock(lucDirectory);
                    _logger.Warn("LuceneDirectory {0} unlocked", luceneDirectory);
                }

                // Ready to search, the reader is opened read-only
                _reader = DirectoryReader.Open(lucDirectory);
                _searcher = new IndexSearcher(_reader);
                TfsSourceControl.Instance.Open(tfsConfigurationServer);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so no instance is left without a reader,
                // searcher or source-control connection.
                _logger.ErrorExceptionWithEventId(EventId.IndexModelConstructorFailed, "ctor failed", ex);
                throw;
            }

            _logger.Trace("exit");
        }
        
        #region dual dispose pattern impl.
        private void Dispose(bool disposing)
        {
            _logger.Trace("enter");
            if (disposing)
            {
                // The searcher built on the reader has nothing to dispose.
                if (_reader != null)
                {
                    _reader.Dispose();
                    _reader = null;
                }

                _searcher = null;
            }

            _logger.Trace("exit");
        }

        /// <summary>
        /// Helper method for each method to determine whether or not
        /// a document exists.
        /// </summary>
        /// <param name="teamProjectCollectionId">
        /// The collection where path(s) are resident.
        /// </param>
        /// <param name="path">The combined path to the document</param>
        /// <returns>True if the document is present in the Index, False otherwise</returns>
        private bool Exists(string teamProjectCollectionId, string path)
        {
            _logger.Trace("enter");
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var exists = LuceneDocumentId(teamProjectCollectionId, path) >= 0;

            sw.Stop();

            TfsGiggleProvider.EventWriteIndexExistsEvent(
                teamProjectCollectionId,
                path,
                sw.ElapsedTicks);

            _logger.Trace("exit");
            return exists;
        }
        #endregion

        #region Index Methods
        /// <summary>
        /// Gets a Write Index (Lucene.IndexWriter).
        /// Only one IndexWriter can be obtained at any one time.
        /// </summary>
        /// <returns>The Lucene.IndexWriter instance, NULL otherwise</returns>
        internal IndexWriter GetIndexWriter()
        {
            _logger.Trace("enter");

            // get the write index directory
            var directory = new DirectoryInfo(_luceneDirectory);
            var lucDirectory = FSDirectory.Open(directory);
            // Returns null while the directory is locked, so callers must check before use.
            // LimitTokenCountAnalyzer caps each field at 10,000 terms, and the rest of a longer
            // file is not indexed. LogByteSizeMergePolicy lets Commit's ForceMergeDeletes purge every
            // segment that holds a deletion.
            if (!IndexWriter.IsLocked(lucDirectory))
            {
                _logger.Info("New IndexWriter created");
                return new IndexWriter(lucDirectory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new LimitTokenCountAnalyzer(_analyzer, 10000)) { OpenMode = OpenMode.APPEND, MergePolicy = new LogByteSizeMergePolicy() });
            }
            
            _logger.Error("LuceneDirectory is currently locked");
            return null;
        }

        /// <summary>
        /// Deletes a document from the index if it is present. Note
        /// the changeset id is not taken into consideration when
        /// deleting, only teamProjectCollectionId and path matter.
        /// </summary>
        /// <param name="writer">Lucene.Net.Index.IndexWriter instance</param>
        /// <param name="teamProjectCollectionId">
        /// The collection where path(s) are resident.
        /// </param>
        /// <param name="path">The combined path to the document (file) </param>
        internal void Delete(
            IndexWriter writer,
            string teamProjectCollectionId,
            string path)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (string.IsNullOrWhiteSpace(teamProjectCollectionId))
            {
                throw new ArgumentNullException("teamProjectCollectionId");
            }
            
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            _logger.Trace("teamProjectCollectionId:{0} path:{1}", teamProjectCollectionId, path);

            // Cancellation is only logged here, and the delete still proceeds.
            if (_cancelToken.IsCancellationRequested)
            {
                _logger.Trace("Cancellation requested");
            }

            try
            {
                // Exists reads the committed reader, so a delete buffered earlier in the same
                // writer still reports the document as present.
                if (Exists(teamProjectCollectionId, path))
                {
                    var termToDelete = new Term(
                        SourceControlDocument.FieldNames.DocumentKey,
                        GetDocumentKey(teamProjectCollectionId, path));

                    // Every document carrying this key is removed. The counters count one, since
                    // Add deletes before re-adding.
                    writer.DeleteDocuments(termToDelete);
                    Statistics.Instance.NumberOfFilesDeleted.Add(1);
                    Statistics.Instance.NumberOfDocuments.Add(-1);

                    _logger.Info("document '{0}:{1}' deleted", teamProjectCollectionId, path);
                }
                else
                {
                    _logger.Trace("Document:'{0}:{1}' was not found in the index, its a new document", teamProjectCollectionId, path);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorExceptionWithEventId(EventId.DocumentDelete, "Exception thrown", ex);
                throw;
            }

            _logger.Trace("exit");
        }

        /// <summary>
        /// This method gets the document key
        /// </summary>
        /// <param name="teamProjectCollectionId">The collection where path(s) are resident.</param>
        /// <param name="path">The combined path to the document (file) </param>
        /// <returns>teamProjectCollectionId:path</returns>
        internal static string GetDocumentKey(string teamProjectCollectionId, string path)
        {
            if (string.IsNullOrWhiteSpace(teamProjectCollectionId))
            {
                throw new ArgumentNullException("teamProjectCollectionId");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // For example, id "abc" and path "$/P/a.cs" give "abc:$/P/a.cs". The extract methods
            // split on ':', so a colon in either part makes them throw.
            return string.Format("{0}:{1}", teamProjectCollectionId, path);
        }

        /// <summary>
        /// Extracts the teamProjectCollectionId from the DocumentKey.
        /// May not be terribly optimized, but it will only be invoked for
        /// non-exact match search results and thats ok.
        /// </summary>
        /// <param name="documentKey">
        /// The document key, has a colon(:) separating the teamProjectCollectionId + path
        /// </param>
        /// <returns>teamProjectCollectionId</returns>
        internal static string GetTeamProjectCollectionIdFromDocumentKey(string documentKey)
        {
            if (string.IsNullOrWhiteSpace(documentKey))
            {
                throw new ArgumentNullException("documentKey");
            }

            // The key must hold exactly one colon. For example, "abc:$/P/a.cs" splits into two
            // parts, while "abc:$/P/a:b.cs" splits into three and throws.
            var components = documentKey.Split(':');
            if (components == null || components.Length != 2)
            {
                throw new ArgumentOutOfRangeException("No ':' in documentKey");
            }

            return components[0];
        }

        /// <summary>
        /// Extracts the path from the DocumentKey.
        /// May not be terribly optimized, but it will only be invoked for
        /// non-exact match search results and thats ok.
        /// </summary>
        /// <param name="documentKey">
        /// The document key, has a colon(:) separating the teamProjectCollectionId + path
        /// </param>
        /// <returns>path</returns>
        internal static string GetPathFromDocumentKey(string documentKey)
        {
            if (string.IsNullOrWhiteSpace(documentKey))
            {
                throw new ArgumentNullException("documentKey");
            }

            var components = documentKey.Split(':');
            if (components == null || components.Length != 2)
            {
                throw new ArgumentOutOfRangeException("No ':' in documentKey");
            }

            return components[1];
        }

        /// <summary>
        /// This method validates a filename against a settings regex
        /// </summary>
        /// <param name="fileName">
        /// The name of the file to validate.
        /// The fileName can contain the whole path also
        /// </param>
        /// <returns>True if the document name matches the regex</returns>
        internal bool IsSupportedFileExtension(string fileName)
        {
            // The extension includes the leading dot, so "waffle.sln" gives ".sln". A name without
            // an extension gives an empty string, and the regex decides whether that passes.
            var extension = Path.GetExtension(fileName);

            return Settings.RegexForKnownFileExtensions.IsMatch(extension);
        }

        /// <summary>
        /// Use this method to add a document to the index. 
        /// </summary>
        /// <param name="writer">
        /// The central Lucene.Net.Index.IndexWriter instance 
        /// </param>
        /// <param name="teamProjectCollectionId">
        /// The collection where path(s) are resident.
        /// </param>
        /// <param name="path">Absolute path to the SourceControl:HEAD/file (example: /src/gigglers/common/waffle.sln) </param>
        /// <returns>
        /// True if the document was added, False otherwise
        /// </returns>
        internal bool Add(
            IndexWriter writer,
            string teamProjectCollectionId,
            string path)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (string.IsNullOrWhiteSpace(teamProjectCollectionId))
            {
                throw new ArgumentNullException("teamProjectCollectionId");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            _logger.Trace("teamProjectCollectionId:{0} path:{1}", teamProjectCollectionId, path);

            // Performance counter for number of files added to the index
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            
            // Add to the index unless the cancel has been requested
            if (_cancelToken.IsCancellationRequested)
            {
                _logger.Trace("Cancellation requested");
                return false;
            }

            try
            {
                var vcs = TfsSourceControl.Instance.GetVersionControlServer(teamProjectCollectionId);

                // regular ole check since, between checkin and now file was deleted
                if (!vcs.ServerItemExists(
                        path,
                        ItemType.File))
                {
                    _logger.Info(
                        "The item {0} was not found, it may have been deleted",
                        path);

                    return false;
                }

                var item = vcs.GetItem(path);

                if (item == null)
                {
                    // item == null can happen if removed between checkin and now.
                    return false;
                }

                // Get the document Id based on the passed parameters
                var id = LuceneDocumentId(teamProjectCollectionId, path);

                // found the doc id, hence the document exists, but the changeset ids dont match, so its an update.
                // if not, add it because it doesnt exist already:
                if (id >= 0)
                {
                    _logger.Trace("Document:{0}:{1} was found with id:{2}", teamProjectCollectionId, path, id);

                    var document = _searcher.Doc(id);
                    var idsIndexed = document.GetValues(SourceControlDocument.FieldNames.ChangesetId);
                    // When the indexed document has no ChangesetId values, neither branch runs.
                    // The new document is then added alongside the old one under the same key.
                    if (idsIndexed != null && idsIndexed.Length > 0)
                    {
                        // Changeset ids are stored as strings, so 1234 is compared as "1234".
                        if (!idsIndexed.Contains(item.ChangesetId.ToString()))
                        {
                            // document is resident but the changeset ids dont match, its an update then:
                            _logger.Trace("Item:{0} not found with changeset-id {1}, deleting prior to adding (an update)", path, item.ChangesetId);
                            // Delete only buffers a delete-by-term in the writer. A delete removes
                            // matching documents added before it, so it must run before
                            // AddDocument below. Reversed, the delete would also drop the new
                            // copy, because both share the same DocumentKey.
                            Delete(writer, teamProjectCollectionId, path);
                        }
                        else
                        {
                            // Document:Item with id, not an update. Do not delete, Do not re-add
                            _logger.Trace("item '{0}' was not updated, not adding it to the index", path);

                            // false since: Document:Item with id not an update.
                            // Do not delete, Do not re-add.
                            return false;
                        }
                    }
                }

                // Got this far, its implies: 
                // -New document (Id will be -1), or 
                // -Existing document with different changeset id(hence an update)
                var doc = SourceControlDocument.Document(item, teamProjectCollectionId, path);
                writer.AddDocument(doc);

                // Update the trend counters for files added
                Statistics.Instance.NumberOfFilesAdded.Add(1);
                // For an update, Delete already subtracted one, so the document count nets to
                // zero.
                Statistics.Instance.NumberOfDocuments.Add(1);

                // Performance counter for number of files added to the index
                sw.Stop();
                // Elapsed time is recorded only for successful adds, in Stopwatch ticks rather
                // than TimeSpan ticks.
                TfsGiggleProvider.EventWriteIndexAddEvent(teamProjectCollectionId, path, sw.ElapsedTicks);

                _logger.Trace("exit. item '{0}' was added", path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorExceptionWithEventId(EventId.DocumentAdd, "Exception caught", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the Lucene document Id
        /// </summary>
        /// <param name="teamProjectCollectionId">
        /// Collection Id, GUID which uniquely identifies a TFS collection
        /// </param>
        /// <param name="path">path</param>
        /// <returns>
        /// Verified Lucene.Net Document Id.
        /// -1 if not found
        /// </returns>
        internal int LuceneDocumentId(string teamProjectCollectionId, string path)
        {
            if (string.IsNullOrWhiteSpace(teamProjectCollectionId))
            {
                throw new ArgumentNullException("teamProjectCollectionId");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            _logger.Trace("path:{0}:{1}", teamProjectCollectionId, path);

            // Cancellation is only logged; the lookup still runs.
            if (_cancelToken.IsCancellationRequested)
            {
                _logger.Trace("Cancellation requested");
            }

            var id = -1;

            var term = new Term(SourceControlDocument.FieldNames.DocumentKey, GetDocumentKey(teamProjectCollectionId, path));
            var termDoc = MultiFields.GetTermDocsEnum(_reader, MultiFields.GetLiveDocs(_reader), term.Field, term.Bytes);
            // The live docs skip deleted documents. The first match is taken, and -1
            // stays when there is none.
            while (termDoc != null && termDoc.NextDoc() != DocIdSetIterator.NO_MORE_DOCS)
            {
                id = termDoc.DocID;
                _logger.Trace("DocumentId for '{0}' is {1}", path, id);
                break;
            }

            _logger.Trace("exit");
            return id;
        }

        /// <summary>
        /// Commits the lucene index to disk. This is only required for Write transactions.
        /// </summary>
        /// <param name="writer">The central Lucene.Net.Index.IndexWriter instance</param>
        internal void Commit(IndexWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            _logger.Trace("enter");
            
            lock (_writerLock)
            {
                // Dispose commits pending adds and deletes and releases the write lock. The writer
                // is unusable afterwards, so each batch needs a fresh GetIndexWriter. The batch's deleted
                // documents are purged first, so ids 0 .. NumberOfDocuments-1 are the live documents.
                writer.ForceMergeDeletes();
                writer.Dispose(); // calls IndexWriter.Commit internally

                // With .NET Task<> the _reader may be stale, so help out here
                var updatedReader = DirectoryReader.OpenIfChanged(_reader);
                if (updatedReader != null)
                {
                    _logger.Info("_reader is not current, creating a new reader and searcher...");

                    // dont forget to cleanup and only then apply new vals to both
                    _reader.Dispose();

                    // Query and GetDocument take _writerLock too, so no search runs on the disposed reader.
                    // LuceneDocumentId and Add run only in the file tasks of the batch this commit ends.
                    _reader = updatedReader;
                    _searcher = new IndexSearcher(_reader);
                    _logger.Info("Done");
                }
            }

            _logger.Trace("exit");
        }

        #endregion

        #region Query Methods

        /// <summary>
        /// Query the search index.
        /// </summary>
        /// <param name="userQuery">The user query</param>
        /// <returns>
        /// A QueryResultDTO instance.
        /// </returns>
        public QueryResultDTO Query(string userQuery)
        {
            _logger.Trace("userQuery:'{0}'", userQuery);

            // A null or blank userQuery returns a QueryResult with an error message
            var queryResultDTO = new QueryResultDTO();
            if (string.IsNullOrWhiteSpace(userQuery))
            {
                queryResultDTO.ErrorMessage = "userQuery is null or whitespace";
                return queryResultDTO;
            }

            // Validation and parsing both see the trimmed text.
            userQuery = userQuery.Trim();

            // We validate the query passed by the user before searching the index
            if (!Settings.RegexForValidatingUserQuery.IsMatch(userQuery))
            {
                var errorMessage = string.Format("The userQuery '{0}' did not pass the validation pattern '{1}'", userQuery, Settings.RegexForValidatingUserQuery.ToString());
                _logger.Trace(errorMessage);
                queryResultDTO.ErrorMessage = errorMessage;
                return queryResultDTO;
            }

            // Performance counter for file searches
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            try 
            {
                // http://lucene.apache.org/java/2_4_1/queryparsersyntax.html
                var parser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, _fieldsToSearch, _analyzer);
                var query = parser.Parse(userQuery);

                // limit the number of documents returned
                var collector = TopScoreDocCollector.Create(Settings.MaxNumberOfDocumentsToReturn, false);

                // Commit swaps and disposes the reader under the same lock
                lock (_writerLock)
                {
                    // Search and record the query in the statistics
                    _searcher.Search(query, collector);
                    // The count and recent-search list are updated only when parsing and searching
                    // succeed.
                    Statistics.Instance.NumberOfSearchesPerformed.Add(1);
                    Statistics.Instance.SessionMostRecentSearches.Add(userQuery);

                    // ScoreDocs is ordered by descending score and is empty, not null, when nothing
                    // matched.
                    var hits = collector.GetTopDocs().ScoreDocs;

                    if (hits == null || hits.Length == 0)
                    {
                        _logger.Trace("No results were found for the query:'{0}'", userQuery);
                    }

                    // project the list of document instances from the scoredocs and send it off to the queryresult.
                    queryResultDTO = QueryResult.GetQueryResultDTO(hits.Select(p => _searcher.Doc(p.Doc)));
                }
            }
            catch (ParseException ex)
            {
                // The full exception text, including the stack trace, goes back to the caller.
                queryResultDTO.ErrorMessage = ex.ToString();
                queryResultDTO.Error = ErrorType.LuceneParseException;
            }
            catch (Exception ex)
            {
                queryResultDTO.ErrorMessage = ex.ToString();
                queryResultDTO.Error = ErrorType.UnknownException;
            }
            
            sw.Stop();
            // Time is recorded even when parsing or searching failed, in Stopwatch ticks.
            TfsGiggleProvider.EventWriteSearchQueryEvent(userQuery, sw.ElapsedTicks);
            Statistics.Instance.TotalSearchTimeInTicks.Add(sw.ElapsedTicks);

            // Counts only documents visible to the current reader, excluding deleted ones.
            queryResultDTO.TotalNumberOfDocumentsInTheIndex = NumberOfDocuments;

            _logger.Trace("exit");
            return queryResultDTO;
        }

        /// <summary>
        /// Gets the total number of documents currently indexed.
        /// </summary>
        public int NumberOfDocuments
        {
            get
            {
               return _reader.NumDocs;
            }
        }

        /// <summary>
        /// Gets a document based on the id
        /// </summary>
        /// <param name="documentId">
        /// The lucene document id.
        /// </param>
        /// <returns>
        /// A QueryResult instance, else NULL if there was no document
        /// </returns>
        public QueryResultDTO GetDocument(int documentId)
        {
            _logger.Trace("enter");
            // MaxDoc counts deleted slots too, so a valid id still needs the live-docs check. Ids
            // belong to the current reader and can point elsewhere after Commit swaps in a
            // reopened reader.
            lock (_writerLock)
            {
                if (documentId < _reader.MaxDoc && documentId >= 0)
                {
                    var liveDocs = MultiFields.GetLiveDocs(_reader);
                    if (liveDocs == null || liveDocs.Get(documentId))
                    {
                        var doc = _searcher.Doc(documentId);
                        if (doc != null)
                        {
                            _logger.Trace("exit");
                            return QueryResult.GetQueryResultDTO(new[] { doc });
                        }
                    }
                    else
                    {
                        _logger.Trace("The document:{0} has been deleted", documentId);
                    }
                }
            }

            _logger.Trace("exit");
            return null;
        }

        /// <summary>
        /// Dispose - required by the IDisposable pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
