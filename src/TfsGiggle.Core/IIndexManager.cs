/*
 * Declares a WCF contract with one call that passes a changeset id.
 */
using System.ServiceModel;
namespace TfsGiggle.Core
 {

 [ServiceContract(Namespace = "http://TfsGiggle.CodePlex.com/NamedPipe1")]
 internal interface IIndexManager
 {
 /// <summary>
 /// One-way, so the caller gets no reply or fault back.
 /// </summary>
 [OperationContract(IsOneWay = true)]
 void NewChangeset(int changesetId);
 }
}
