// Stand-in for TFS's Microsoft.TeamFoundation.Framework.Client: the collections, the registry and the event
// subscriptions, kept in the stand-in's store (Store.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Common;

namespace Microsoft.TeamFoundation.Framework.Client
{
    public class TeamProjectCollection
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }
    }

    public interface ITeamProjectCollectionService
    {
        IList<TeamProjectCollection> GetCollections();

        TeamProjectCollection GetCollection(Guid collectionId);
    }

    public interface ITeamFoundationRegistry
    {
        string GetValue(string path);

        void SetValue(string path, string value);
    }

    public enum DeliveryType
    {
        EmailHtml,
        EmailPlaintext,
        Soap
    }

    public enum DeliverySchedule
    {
        Immediate,
        Daily,
        Weekly
    }

    public class DeliveryPreference
    {
        public DeliveryType Type { get; set; }

        public DeliverySchedule Schedule { get; set; }

        public string Address { get; set; }
    }

    public interface IEventService
    {
        int SubscribeEvent(string eventType, string filterExpression, DeliveryPreference preference);

        void UnsubscribeEvent(int subscriptionId);
    }

    internal class TeamProjectCollectionService : ITeamProjectCollectionService
    {
        public IList<TeamProjectCollection> GetCollections()
        {
            return TfsStandInStore.Read().Collections.Select(c => new TeamProjectCollection { Id = c.Id, Name = c.Name }).ToList();
        }

        public TeamProjectCollection GetCollection(Guid collectionId)
        {
            var collection = GetCollections().FirstOrDefault(c => c.Id == collectionId);
            if (collection == null)
            {
                throw new ArgumentException("No team project collection with id " + collectionId);
            }
            return collection;
        }
    }

    internal class TeamFoundationRegistry : ITeamFoundationRegistry
    {
        private readonly Guid _collectionId;

        internal TeamFoundationRegistry(Guid collectionId)
        {
            _collectionId = collectionId;
        }

        public string GetValue(string path)
        {
            var entry = TfsStandInStore.Read().Registry.Find(r => r.CollectionId == _collectionId && r.Path == path);
            return entry == null ? null : entry.Value;
        }

        public void SetValue(string path, string value)
        {
            TfsStandInStore.Update(data =>
            {
                data.Registry.RemoveAll(r => r.CollectionId == _collectionId && r.Path == path);
                data.Registry.Add(new RegistryData { CollectionId = _collectionId, Path = path, Value = value });
                return value;
            });
        }
    }

    internal class EventService : IEventService
    {
        private readonly Guid _collectionId;

        internal EventService(Guid collectionId)
        {
            _collectionId = collectionId;
        }

        public int SubscribeEvent(string eventType, string filterExpression, DeliveryPreference preference)
        {
            return TfsStandInStore.Update(data =>
            {
                var id = data.Subscriptions.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
                // Only the address is kept. The filter expression and the delivery type and
                // schedule are ignored, so every CheckinEvent of the collection goes to this
                // address, whereas TFS delivers only the events that match the filter.
                data.Subscriptions.Add(new SubscriptionData { Id = id, CollectionId = _collectionId, EventType = eventType, Address = preference.Address });
                return id;
            });
        }

        public void UnsubscribeEvent(int subscriptionId)
        {
            TfsStandInStore.Update(data => data.Subscriptions.RemoveAll(s => s.Id == subscriptionId && s.CollectionId == _collectionId));
        }
    }
}
