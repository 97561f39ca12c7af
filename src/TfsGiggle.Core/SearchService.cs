/*
 * Implements the WCF search contract by forwarding each call to the shared JobManager.Instance and
 * its IndexModel. WCF keeps one instance of the class and lets calls run concurrently, so it holds
 * no state of its own beyond its logger.
 */
using System.ServiceModel;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The search service: ISearch over JobManager.Instance and its index.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SearchService : ISearch
    {
        private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));

        public QueryResultDTO Query(string userQuery)
        {
            _logger.Trace("userQuery:{0}", userQuery);
            return JobManager.Instance.IndexModel.Query(userQuery);
        }

        public int GetNumberOfDocuments()
        {
            return JobManager.Instance.IndexModel.NumberOfDocuments;
        }

        public QueryResultDTO GetDocument(int documentId)
        {
            return JobManager.Instance.IndexModel.GetDocument(documentId);
        }

        public string GetStatistics()
        {
            return JobManager.Instance.GetStatistics();
        }

        /// <summary>
        /// Lets a client queue a changeset by hand, in the same way a TFS check-in notification
        /// does through CheckinNotificationService.
        /// </summary>
        public void AddChangeset(string teamProjectCollectionId, int changesetId)
        {
            _logger.Trace("teamProjectCollectionId:{0} changesetId:{1}", teamProjectCollectionId, changesetId);
            JobManager.Instance.AddJob(teamProjectCollectionId, changesetId);
        }
    }
}
