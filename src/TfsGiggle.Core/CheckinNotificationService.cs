/*
 * Receives TFS's SOAP check-in notification and turns it into an indexing job. Notify reads the
 * changeset number from the event XML. It reads the collection id from the query string of the
 * address the message was sent to, which TfsUtil builds when it subscribes. It then hands both to
 * JobManager.Instance.AddJob.
 */
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Xml.Linq;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// TFS's event notification, as TFS posts it to a SOAP subscription's address.
    /// </summary>
    [ServiceContract(Namespace = CheckinNotificationService.Namespace)]
    public interface ICheckinNotification
    {
        [OperationContract(Action = CheckinNotificationService.Namespace + "/Notify")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Document)]
        void Notify(string eventXml, string tfsIdentityXml);
    }

    /// <summary>
    /// Queues the changeset of each CheckinEvent for the collection named by the subscription's address.
    /// </summary>
    public class CheckinNotificationService : ICheckinNotification
    {
        /// <summary>
        /// Used both as the contract's namespace and as the prefix of the Notify action, so the
        /// service matches the SOAP action TFS sends.
        /// </summary>
        public const string Namespace = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03";
        internal const string CollectionIdParameter = "collectionId";
        private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));

        public void Notify(string eventXml, string tfsIdentityXml)
        {
            _logger.Trace("eventXml:{0}", eventXml);
            // Takes the first element named Number, with no XML namespace, anywhere in the event.
            // If there is none, First throws, and a non-numeric value makes int.Parse throw.
            var changesetId = int.Parse(XDocument.Parse(eventXml).Descendants("Number").First().Value);
            var address = OperationContext.Current.IncomingMessageHeaders.To;
            // For an address whose query is "?collectionId=abc" this yields "abc"; without the
            // parameter it yields null.
            var teamProjectCollectionId = HttpUtility.ParseQueryString(address.Query)[CollectionIdParameter];
            JobManager.Instance.AddJob(teamProjectCollectionId, changesetId);
            _logger.Trace("exit");
        }
    }
}
