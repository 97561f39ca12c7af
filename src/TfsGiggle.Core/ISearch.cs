/*
 * Declares the search service's WCF contracts. ISearch offers queries, document counts,
 * single-document lookup, statistics and changeset submission. IAsyncSearch gives the same
 * operations in Begin/End form under the contract name ISearch and the same namespace, so the two
 * describe one service. AddChangeset has no asynchronous counterpart.
 */
namespace TfsGiggle.Core
{
    using System;
    using System.ServiceModel;

    [ServiceContract(Name = "ISearch", Namespace = "http://tfsgiggle.codeplex.com")]
    public interface IAsyncSearch
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginQuery(string userQuery, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Not marked as an operation: WCF pairs it with BeginQuery by name, and it must receive
        /// the IAsyncResult that BeginQuery returned.
        /// </summary>
        QueryResultDTO EndQuery(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetNumberOfDocuments(AsyncCallback callback, object asyncState);

        int EndGetNumberOfDocuments(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetDocument(int documentId, AsyncCallback callback, object asyncState);

        QueryResultDTO EndGetDocument(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetStatistics(AsyncCallback callback, object asyncState);

        string EndGetStatistics(IAsyncResult result);
    }

    [ServiceContract(Namespace = "http://tfsgiggle.codeplex.com")]
    public interface ISearch
    {
        [OperationContract]
        QueryResultDTO Query(string userQuery);

        [OperationContract]
        int GetNumberOfDocuments();

        [OperationContract]
        QueryResultDTO GetDocument(int documentId);

        [OperationContract]
        string GetStatistics();

        [OperationContract]
        void AddChangeset(string teamProjectCollectionId, int changesetId);
    }
}
