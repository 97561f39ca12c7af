/*
 * Runs an interactive console client for a search service reached over net.tcp on localhost port
 * 8086 with no security. Each input line that is "status:", in any letter case, lists every
 * indexed document with its changesets and work items. Any other non-blank line is sent as a
 * query, and the matching files, changesets and work items are printed. A blank line or end of
 * input ends the program.
 */
using System;
using System.Linq;
using System.ServiceModel;
using TfsGiggle.Core;
using NLog;

namespace TfsGiggle.Console
{
    class Program
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        
        static void Main(string[] args)
        {
            var address = new EndpointAddress("net.tcp://localhost:8086/Search");
            var binding = new NetTcpBinding(SecurityMode.None);
            var cf = new ChannelFactory<ISearch>(binding, address);
            // One proxy is created here and reused for every request in the loop below.
            var searchSvc = cf.CreateChannel();

            System.Console.WriteLine("Enter a query");

            string query;
            // ReadLine returns null at end of input, which IsNullOrWhiteSpace treats like a blank
            // line, so either one stops the loop.
            while(!string.IsNullOrWhiteSpace(query = System.Console.ReadLine()))
            {
                // Lowercasing makes "STATUS:" match too, but there is no trimming, so " status:"
                // with a leading space is sent as an ordinary query.
                if(query.ToLowerInvariant().Equals("status:"))
                {
                    var num = searchSvc.GetNumberOfDocuments();
                    System.Console.WriteLine("There are {0} documents in the index", num);
                    // Documents are fetched by position from 0 to num - 1, with one service call
                    // per document.
                    for(var i=0; i < num; i++)
                    {
                        var doc = searchSvc.GetDocument(i);

                        // Only the first file's name is checked, and a document whose name is
                        // blank is logged and left out of the listing.
                        if (string.IsNullOrWhiteSpace(doc.Files[0].Name))
                        {
                            _logger.Warn("There's something fishy goin on");
                            continue;
                        }

                        System.Console.WriteLine("Name:{0}", doc.Files[0].Name);

                        for(var j=0; j< doc.Changesets.Count();j++)
                        {
                            var cs = doc.Changesets[j];
                            System.Console.WriteLine("  Changeset:{0} {1} {2}", cs.Id, cs.Committer, cs.Comment);
                        }
                        System.Console.WriteLine();
                        for(var j=0; j< doc.Workitems.Count();j++)
                        {
                            var wi = doc.Workitems[j];
                            System.Console.WriteLine("  Workitem:{0} {1}", wi.Id, wi.Title);
                        }
                        System.Console.WriteLine();
                    }
                }
                else
                {
                    var result = searchSvc.Query(query);
                    // A null result counts as no matches, and continue goes straight back to
                    // reading the next line.
                    if (result == null)
                    {
                        System.Console.WriteLine("No results");
                        continue;
                    }

                    System.Console.WriteLine("Files");
                    foreach (var file in result.Files)
                        System.Console.WriteLine("Name:{0}", file.Name);

                    System.Console.WriteLine("Changesets");
                    foreach (var c in result.Changesets)
                        System.Console.WriteLine("{0} {1} {2}", c.Id, c.Committer, c.Comment);

                    System.Console.WriteLine("Workitems");
                    foreach (var wi in result.Workitems)
                        System.Console.WriteLine("{0} {1}", wi.Id, wi.Title);
                }
            }
        }
    }
}
