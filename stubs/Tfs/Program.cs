// Stand-in for TFS's administration and checkin: `mono TfsStandIn.exe collection COLLECTION` creates a team project
// collection; `mono TfsStandIn.exe checkin COLLECTION COMMITTER COMMENT CHANGE...` checks in a changeset, where a
// CHANGE is add=$/Project/path=LOCALFILE, edit=$/Project/path=LOCALFILE, delete=$/Project/path, or workitem=ID=TITLE.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "collection")
            {
                Console.WriteLine("Team project collection {0}: {1}", args[1], TfsStandInStore.CreateCollection(args[1]));
                return 0;
            }

            if (args.Length < 5 || args[0] != "checkin")
            {
                Console.Error.WriteLine("usage: TfsStandIn.exe collection COLLECTION");
                Console.Error.WriteLine("       TfsStandIn.exe checkin COLLECTION COMMITTER COMMENT add=$/P/a.cs=FILE|edit=$/P/a.cs=FILE|delete=$/P/a.cs|workitem=ID=TITLE ...");
                return 2;
            }

            var workItems = new List<WorkItemData>();
            var changes = new List<ChangeData>();
            for (var i = 4; i < args.Length; i++)
            {
                var parts = args[i].Split(new[] { '=' }, 3);
                if (parts[0] == "workitem")
                {
                    workItems.Add(new WorkItemData { Id = int.Parse(parts[1]), Title = parts[2] });
                    continue;
                }
                var changeType = (ChangeType)Enum.Parse(typeof(ChangeType), parts[0], true);
                changes.Add(new ChangeData
                {
                    ChangeType = changeType,
                    ServerItem = parts[1],
                    Content = changeType == ChangeType.Delete ? null : File.ReadAllText(parts[2])
                });
            }

            // Writes the changeset straight into the store, with no workspace or pending changes,
            // unlike a TFS checkin, which commits a workspace's pending changes.
            var number = TfsStandInStore.Checkin(args[1], args[2], args[3], workItems, changes);
            Console.WriteLine("Changeset {0} checked in", number);
            return 0;
        }
    }
}
