/*
 * Holds a verification token and a read-only registration id for email registration; the token
 * setter passes its inequality check and assignment to the inherited NotifyIf.
 */
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
  public class EnterVerificationTokenViewModel : NotifyPropertyAndLoading
  {
    string _verificationToken;
    public string VerificationToken
    {
      get { return _verificationToken; }
      set { NotifyIf(_verificationToken != value, () => _verificationToken = value, nameof(VerificationToken)); }
    }

    public string VisibleRegistrationId { get; }

    public EnterVerificationTokenViewModel(string visibleRegistrationId, string verificationToken)
    {
      VisibleRegistrationId = visibleRegistrationId;
      // Sets the backing field directly, so NotifyIf is not called during construction.
      _verificationToken = verificationToken;
    }

  }
}
