/*
 * Sets up and removes the engine's CheckinEvent subscriptions in every team project collection of
 * a TFS server. Subscribing writes the notification address into each collection's registry. It
 * then subscribes with a SOAP address that carries the collection's id, which
 * CheckinNotificationService reads back. Unsubscribing pairs the saved ids with the collections by
 * position, so the server must list the collections in the same order as when subscribing.
 */
using System;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using NLog;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The engine's place in TFS: its CheckinEvent subscriptions and its registration, in every team project
    /// collection.
    /// </summary>
    public static class TfsUtil
    {
        internal const string RegistrationPath = "/Service/Registration/RegistrationExtendedAttribute/TfsGiggle/Uri";
        private static readonly LoggerWithEventId _logger = (LoggerWithEventId)LogManager.GetCurrentClassLogger(typeof(LoggerWithEventId));

        /// <summary>
        /// Subscribes the address to the CheckinEvent of each collection, with the collection's id in the delivery
        /// address, and registers the address. Returns the subscription ids, in the order of the collections.
        /// </summary>
        public static int[] SubscribeToCheckinEvents(Uri tfsUrl, Uri notificationAddress)
        {
            if (notificationAddress == null)
            {
                throw new ArgumentNullException("notificationAddress");
            }

            _logger.Trace("tfsUrl:{0} notificationAddress:{1}", tfsUrl, notificationAddress);
            // Select is lazy; ToArray runs every subscription now, one collection after another.
            return GetTeamProjectCollections(tfsUrl).Select(collection =>
            {
                collection.GetService<ITeamFoundationRegistry>().SetValue(RegistrationPath, notificationAddress.AbsoluteUri);
                var preference = new DeliveryPreference
                    {
                        Type = DeliveryType.Soap,
                        Schedule = DeliverySchedule.Immediate,
                        Address = string.Format("{0}?{1}={2}", notificationAddress.AbsoluteUri, CheckinNotificationService.CollectionIdParameter, collection.InstanceId)
                    };
                var id = collection.GetService<IEventService>().SubscribeEvent("CheckinEvent", string.Empty, preference);
                _logger.Info("Subscribed {0} to the CheckinEvent of {1} as {2}", preference.Address, collection.Uri, id);
                return id;
            }).ToArray();
        }

        public static void UnSubscribeToCheckinEvent(Uri tfsUrl, int[] subscriptionIds)
        {
            if (subscriptionIds == null)
            {
                throw new ArgumentNullException("subscriptionIds");
            }

            _logger.Trace("tfsUrl:{0}", tfsUrl);
            var collections = GetTeamProjectCollections(tfsUrl);
            // Stops at the shorter of the two arrays: three ids and two collections unsubscribe
            // only the first two ids.
            for (var i = 0; i < subscriptionIds.Length && i < collections.Length; i++)
            {
                collections[i].GetService<IEventService>().UnsubscribeEvent(subscriptionIds[i]);
            }
        }

        private static TfsTeamProjectCollection[] GetTeamProjectCollections(Uri tfsUrl)
        {
            var server = TfsConfigurationServerFactory.GetConfigurationServer(tfsUrl);
            server.EnsureAuthenticated();
            // Each entry is a connected TfsTeamProjectCollection for one collection that the
            // configuration server lists.
            return server.GetService<ITeamProjectCollectionService>().GetCollections().Select(c => server.GetTeamProjectCollection(c.Id)).ToArray();
        }
    }
}
