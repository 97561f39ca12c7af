/*
 * Holds one changeset to index and the state of its processing, as a serializable record.
 */
using System;

namespace TfsGiggle.Core
{
    /// <summary>
    /// A changeset to index, kept in the persistent job store.
    /// </summary>
    [Serializable]
    public class Job
    {
        /// <summary>
        /// Lets serializers build a Job and then set its properties; it leaves ID null and Status
        /// at None.
        /// </summary>
        public Job()
        {
        }

        /// <summary>
        /// Gives a new job a fresh GUID as its ID, the current UTC time as SubmittedDate and the
        /// Waiting state. RetryCount starts at 0 and ChangedDate at null.
        /// </summary>
        public Job(string teamProjectCollectionId, int changesetId)
        {
            ID = Guid.NewGuid().ToString();
            TeamProjectCollectionId = teamProjectCollectionId;
            ChangesetId = changesetId;
            SubmittedDate = DateTime.UtcNow;
            Status = State.Waiting;
        }

        public string ID { get; set; }

        public string TeamProjectCollectionId { get; set; }

        public int ChangesetId { get; set; }

        public DateTime? SubmittedDate { get; set; }

        public DateTime? ChangedDate { get; set; }

        public State Status { get; set; }

        public string ErrorMessage { get; set; }

        public int RetryCount { get; set; }
    }
}
