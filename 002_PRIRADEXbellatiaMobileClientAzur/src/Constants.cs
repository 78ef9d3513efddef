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
    }
}
