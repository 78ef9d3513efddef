/*
 * Describes an email registration: an address, an optional remark group id and a region. The
 * common settings are forwarded unchanged to RegistrationBase, and every property stays writable
 * after construction.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration
{   
    public class EmailRegistration : RegistrationBase
    {
        public string EmailAddress { get; set; }
        public Guid? RemarkGroupId { get; set; }
        public string Region { get; set; }

        public EmailRegistration(
            string emailAddress, Guid? remarkGroupId, string region,
            bool allowLogout, int historyOffset, string categoryIDs, string supportEmailAddress) : base(allowLogout, historyOffset, categoryIDs, supportEmailAddress)
        {
            EmailAddress = emailAddress;
            RemarkGroupId = remarkGroupId;
            Region = region;
        }
    }
}
