using System;

namespace PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration
{
    /// <summary>
    /// Stores an application id and a redirect URI. It also stores an email address and a remark
    /// group id, each next to a separate string naming a field. The common settings go to
    /// RegistrationBase, and the constructor only copies its arguments into writable properties.
    /// </summary>
    public class IntuneRegistration : RegistrationBase
    {
        public string ApplicationId { get; set; }
        public string RedirectUri { get; set; }
        public string EmailAddress { get; set; }
        public string ActiveDirectoryEmailAddressField { get; set; }
        /// <summary>
        /// Nullable, so a registration can hold no remark group id while still naming the field
        /// string.
        /// </summary>
        public Guid? RemarkGroupId { get; set; }
        public string ActiveDirectoryRemarkGroupIdField { get; set; }

        public IntuneRegistration(
            string applicationId, string redirectUri, string emailAddress, string activeDirectoryEmailAddressField, Guid? remarkGroupId, string activeDirectoryRemarkGroupIdField,
            bool allowLogout, int historyOffset, string categoryIDs, string supportEmailAddress) : base(allowLogout, historyOffset, categoryIDs, supportEmailAddress)
        {
            ApplicationId = applicationId;
            RedirectUri = redirectUri;
            EmailAddress = emailAddress;
            ActiveDirectoryEmailAddressField = activeDirectoryEmailAddressField;
            RemarkGroupId = remarkGroupId;
            ActiveDirectoryRemarkGroupIdField = activeDirectoryRemarkGroupIdField;
        }
    }
}
