/*
 * Carries one query's answer across the WCF contract: the matching changesets, work items and
 * files, plus timing, index size and an error description.
 */
using System.Runtime.Serialization;

namespace TfsGiggle.Core
{
    [DataContract]
    public class QueryResultDTO
    {
        /// <summary>
        /// Starts with zero-length arrays, so a result with no hits has no null lists.
        /// </summary>
        public QueryResultDTO()
        {
            Files = new TfsGiggleFile[0];
            Changesets = new TfsGiggleChangeset[0];
            Workitems = new TfsGiggleWorkitem[0];
        }

        [DataMember]
        public TfsGiggleChangeset[] Changesets;
        [DataMember]
        public TfsGiggleWorkitem[] Workitems;
        [DataMember]
        public TfsGiggleFile[] Files;
        [DataMember]
        public long GetQueryResultDTOProcessingTimeInTicks;
        [DataMember]
        public int TotalNumberOfDocumentsInTheIndex;
        [DataMember]
        public string ErrorMessage;
        [DataMember]
        public ErrorType Error;
    }
}
