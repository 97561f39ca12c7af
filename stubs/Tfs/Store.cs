// Stand-in for a Team Foundation Server, which can't be had here: its collections, changesets, registry values and
// event subscriptions are kept in one XML file in the folder that the environment variable TFS_STANDIN_STORE names.
// A checkin adds a changeset and, as TFS does, posts the CheckinEvent notification to every subscribed address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Common
{
    public class StoreData
    {
        public List<CollectionData> Collections = new List<CollectionData>();
        public List<ChangesetData> Changesets = new List<ChangesetData>();
        public List<RegistryData> Registry = new List<RegistryData>();
        public List<SubscriptionData> Subscriptions = new List<SubscriptionData>();
    }

    public class CollectionData
    {
        public Guid Id;
        public string Name;
    }

    public class ChangesetData
    {
        public Guid CollectionId;
        public int Number;
        public string Committer;
        public string Comment;
        public DateTime Date;
        public List<WorkItemData> WorkItems = new List<WorkItemData>();
        public List<ChangeData> Changes = new List<ChangeData>();
    }

    public class WorkItemData
    {
        public int Id;
        public string Title;
    }

    public class ChangeData
    {
        public ChangeType ChangeType;
        public string ServerItem;
        public string Content;
    }

    public class RegistryData
    {
        public Guid CollectionId;
        public string Path;
        public string Value;
    }

    public class SubscriptionData
    {
        public int Id;
        public Guid CollectionId;
        public string EventType;
        public string Address;
    }

    public static class TfsStandInStore
    {
        public const string DirectoryVariable = "TFS_STANDIN_STORE";
        public const string NotificationNamespace = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03";
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(StoreData));

        public static StoreData Read()
        {
            return Access(data => data, false);
        }

        public static T Update<T>(Func<StoreData, T> change)
        {
            return Access(change, true);
        }

        private static T Access<T>(Func<StoreData, T> use, bool write)
        {
            var directory = Environment.GetEnvironmentVariable(DirectoryVariable);
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new InvalidOperationException(DirectoryVariable + " does not name the stand-in's folder");
            }
            Directory.CreateDirectory(directory);
            var file = Path.Combine(directory, "tfs.xml");
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        var data = stream.Length == 0 ? new StoreData() : (StoreData)_serializer.Deserialize(stream);
                        var result = use(data);
                        if (write)
                        {
                            stream.SetLength(0);
                            _serializer.Serialize(stream, data);
                        }
                        return result;
                    }
                }
                catch (IOException) when (attempt < 200)
                {
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// Adds a changeset to the collection, creating the collection at its first checkin, and posts the
        /// CheckinEvent to the collection's subscribers. Returns the changeset's number.
        /// </summary>
        public static int Checkin(string collectionName, string committer, string comment, IEnumerable<WorkItemData> workItems, IEnumerable<ChangeData> changes)
        {
            var changeset = new ChangesetData { Committer = committer, Comment = comment, Date = DateTime.UtcNow };
            changeset.WorkItems.AddRange(workItems);
            changeset.Changes.AddRange(changes);
            var subscriptions = Update(data =>
            {
                // A checkin to an unknown collection name creates that collection, whereas TFS
                // accepts checkins only into an existing one.
                var collection = EnsureCollection(data, collectionName);
                changeset.CollectionId = collection.Id;
                changeset.Number = data.Changesets.Where(c => c.CollectionId == collection.Id).Select(c => c.Number).DefaultIfEmpty(0).Max() + 1;
                data.Changesets.Add(changeset);
                return data.Subscriptions.FindAll(s => s.CollectionId == collection.Id && s.EventType == "CheckinEvent");
            });

            // Subscribers are posted to one at a time, on the caller's thread and after the store
            // has been written, so Checkin returns only once every post has finished or failed.
            // TFS delivers notifications asynchronously on the server.
            foreach (var subscription in subscriptions)
            {
                Notify(subscription.Address, changeset);
            }
            return changeset.Number;
        }

        /// <summary>
        /// Creates the team project collection unless it exists. Returns its id.
        /// </summary>
        public static Guid CreateCollection(string collectionName)
        {
            return Update(data => EnsureCollection(data, collectionName).Id);
        }

        private static CollectionData EnsureCollection(StoreData data, string collectionName)
        {
            var collection = data.Collections.Find(c => string.Equals(c.Name, collectionName, StringComparison.OrdinalIgnoreCase));
            if (collection == null)
            {
                collection = new CollectionData { Id = Guid.NewGuid(), Name = collectionName };
                data.Collections.Add(collection);
            }
            return collection;
        }

        private static void Notify(string address, ChangesetData changeset)
        {
            // Only the changeset's number, committer and comment go into the event, which is far
            // fewer fields than TFS's CheckinEvent carries.
            var eventXml = new XElement("CheckinEvent",
                new XElement("Number", changeset.Number),
                new XElement("Committer", changeset.Committer),
                new XElement("Comment", changeset.Comment));
            XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
            XNamespace ns = NotificationNamespace;
            var envelope = new XElement(soap + "Envelope",
                new XElement(soap + "Body",
                    new XElement(ns + "Notify",
                        new XElement(ns + "eventXml", eventXml.ToString()),
                        new XElement(ns + "tfsIdentityXml", new XElement("TeamFoundationServer", new XAttribute("InstanceId", changeset.CollectionId)).ToString()))));
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/soap+xml; charset=utf-8; action=\"" + NotificationNamespace + "/Notify\"";
                    client.UploadString(address, envelope.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (WebException ex)
            {
                Console.Error.WriteLine("The CheckinEvent could not be delivered to {0}: {1}", address, ex.Message);
            }
        }
    }
}
