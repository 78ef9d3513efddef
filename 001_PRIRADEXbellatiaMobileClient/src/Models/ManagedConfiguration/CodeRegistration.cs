/*
 * Holds a code-based registration: one code string plus the shared logout, history, category and
 * support settings passed on to RegistrationBase.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration
{
    public class CodeRegistration : RegistrationBase
    {
        public string Code { get; set; }

        public CodeRegistration(
            string code,
            bool allowLogout, int historyOffset, string categoryIDs, string supportEmailAddress) : base(allowLogout, historyOffset, categoryIDs, supportEmailAddress)
        {
            Code = code;
        }
    }
}
