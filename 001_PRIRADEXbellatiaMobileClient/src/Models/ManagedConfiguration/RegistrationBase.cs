/*
 * Holds the settings that all three registration kinds share: a logout flag, a history offset, a
 * category id string and a support email address. They are set once by the constructor and stay
 * writable afterwards.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration
{
    public class RegistrationBase
    {
        public bool AllowLogout { get; set; }        
        public int HistoryOffset { get; set; }        
        /// <summary>
        /// Kept as one string; nothing here splits it into separate ids.
        /// </summary>
        public string CategoryIDs { get; set; }        
        public string SupportEmailAddress { get; set; }

        public RegistrationBase(bool allowLogout, int historyOffset, string categoryIDs, string supportEmailAddress)
        {
            AllowLogout = allowLogout;
            HistoryOffset = historyOffset;
            CategoryIDs = categoryIDs;
            SupportEmailAddress = supportEmailAddress;
        }
    }
}
