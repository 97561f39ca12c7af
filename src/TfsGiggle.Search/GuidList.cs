/*
 * Holds the command-set and package GUIDs as const strings, which attribute arguments can use,
 * plus the command set parsed once as a Guid.
 */
using System;
namespace TfsGiggle.Search
{
    internal static class GuidList
    {
        public const string guid_TfsGiggleSearchCmdSetString = "f509aeb0-81a9-4452-bad6-361982b24a8d";
        public const string guid_TfsGiggleSearchPkgString = "f4de8125-1c9c-4d98-bbaf-5a0bcfda7293";

        public static readonly Guid guid_TfsGiggleSearchCmdSet = new Guid(guid_TfsGiggleSearchCmdSetString);
    }
}
