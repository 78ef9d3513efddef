using System;

namespace PRIRADEX.bellatia.MobileClient.AzureAd
{
    static class Constants
    {
        /// <summary>
        /// API version sent with every directory query.
        /// </summary>
        internal const string ApiVersion = "1.6";
        internal const string CommonAuthority = "https://login.windows.net/common";
        internal const string GraphResourceUri = "https://graph.windows.net";
        /// <summary>
        /// Address of the directory's user query. The environment variable BELLATIA_DIRECTORY_URL points it
        /// elsewhere (a directory on this machine); the sign-in's resource stays GraphResourceUri.
        /// </summary>
        internal static string DirectoryUrl { get; } = Environment.GetEnvironmentVariable("BELLATIA_DIRECTORY_URL") ?? GraphResourceUri;
    }
}
