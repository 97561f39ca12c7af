/*
 * Connects to the TFS configuration server at a URI and wraps it as ITfsConfigurationServer,
 * rejecting a null URI.
 */
using System;
using Microsoft.TeamFoundation.Client;

namespace TfsGiggle.Core
{
    public static class TfsConfigurationServerFactoryImpl
    {
        public static ITfsConfigurationServer GetConfigurationServer(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            return new TfsConfigurationServerImpl(TfsConfigurationServerFactory.GetConfigurationServer(uri));
        }
    }
}
