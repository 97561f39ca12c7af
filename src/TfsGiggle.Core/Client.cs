/*
 * Opens a WCF client channel to the search service, either at a given address or, when handed a
 * TFS collection URL, at an address derived from the service's entry in the TFS registry. For a
 * TFS URL the constructor authenticates, reads the registered URI through
 * GetRegisteredTfsGiggleUri, moves one port up and builds a ChannelFactory over the binding from
 * GetBinding. The channel it creates is exposed as Search. Dispose closes the factory and then the
 * channel, and nulls both fields.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using System.ServiceModel.Description;

namespace TfsGiggle.Core
{
    public class Client : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can close it; null once disposed.
        /// </summary>
        private ChannelFactory<IAsyncSearch> _factory;

        internal IAsyncSearch Search { get; private set; }

        internal Client()
            : this("net.tcp://localhost:8086/Search")
        {
        }

        internal Client(string url)
        {
            // Rejects null, empty and whitespace-only URLs before any network work.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }
            Trace.TraceInformation("Client:url:{0}", url);

            try
            {
                Uri uri;

                //create channel factory
                Binding binding = GetBinding();

                if (url.ToUpperInvariant().Trim().Contains("/TFS/"))
                {
                    Trace.TraceInformation("Client:url appears to be a tfs url");

                    //try to connect to tfs
                    var tfs = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(url));
                    tfs.EnsureAuthenticated();

                    Trace.TraceInformation("Client:Connected to tfs at {0}", url);

                    //get endpoint from registrationentry
                    var tfsGiggleUri = GetRegisteredTfsGiggleUri(tfs);
                    if (tfsGiggleUri == null)
                    {
                        throw new ArgumentException("No TfsGiggle service is registered");
                    }

                    string searchConnectionUri = string.Format("{0}://{1}:{2}/Search",
                        binding.Scheme,
                        tfsGiggleUri.DnsSafeHost,
                        tfsGiggleUri.Port + 1);
                    uri = new Uri(searchConnectionUri);
                    Trace.TraceInformation("Client:SearchConnectionUri is:{0}", uri);
                }
                else
                {
                    uri = new Uri(url);
                }

                // The factory must use the same binding whose scheme built the URI.
                var address = new EndpointAddress(uri, new AddressHeader[0]);
                _factory = new ChannelFactory<IAsyncSearch>(binding, address);

                //create channel
                Search = _factory.CreateChannel();

                Trace.TraceInformation("Client:Channel created");
            }
            catch (Exception exception)
            {
                // Logged and then rethrown with throw; so callers see the original exception and
                // stack trace.
                Trace.TraceError("Exception caught:{0}", exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Picks the metadata exchange binding that matches the transport: TCP for NetTcpBinding,
        /// HTTP for anything else.
        /// </summary>
        internal static Binding GetMexBinding(Binding binding)
        {
            if (binding is NetTcpBinding)
                return MetadataExchangeBindings.CreateMexTcpBinding();
            return MetadataExchangeBindings.CreateMexHttpBinding();
        }


        /// <summary>
        /// Security is off and both size limits are Int32.MaxValue; in buffered mode WCF requires
        /// MaxBufferSize to equal MaxReceivedMessageSize, so the two must change together.
        /// </summary>
        internal static Binding GetBinding()
        {
            // Buffered, as the console binds: a buffered client can't talk to a streamed endpoint.
            return new NetTcpBinding()
            {
                Security = { Mode = SecurityMode.None },
                MaxReceivedMessageSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue
            };
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each field is nulled after closing, so a second Dispose does nothing.
                if (_factory != null)
                {
                    _factory.Close();
                    _factory = null;
                }

                if (Search != null)
                {
                    ((IClientChannel)Search).Close();
                    Search = null;
                }
            }
        }

        internal static Uri GetRegisteredTfsGiggleUri(TfsTeamProjectCollection tfs)
        {
            var registryService = tfs.GetService<ITeamFoundationRegistry>();
            var registrationEntryValue = registryService.GetValue("/Service/Registration/RegistrationExtendedAttribute/TfsGiggle/Uri");

            // A missing or blank registry value yields null, which callers turn into an
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(registrationEntryValue))
            {
                Trace.TraceInformation("Client.GetRegisteredTfsGiggleUri:No TfsGiggle service registered at {0}", "/Service/Registration/RegistrationExtendedAttribute/TfsGiggle/Uri");
                return null;
            }

            // A malformed registry value makes the Uri constructor throw UriFormatException.
            return new Uri(registrationEntryValue);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
