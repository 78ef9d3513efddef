/*
 * Holds the display data for one registration's detail screen and builds the texts shown there.
 * Each settable property passes a "value differs" check and the field assignment to NotifyIf from
 * NotifyPropertyAndLoading. The constructor writes the fields directly instead of going through
 * these setters. RegistrationTimeText, VisibleRegistrationId and IdentifierText have no fields of
 * their own; they are computed from the stored values each time they are read.
 */
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.Registration.Details {
    /// <summary>
    /// The base class supplies NotifyIf and the loading state used by the page.
    /// </summary>
    public class ViewModel : NotifyPropertyAndLoading {

        public Guid RegistrationId {
            get => _registrationId;
            // The comparison result and the assignment are both handed to NotifyIf.
            set => NotifyIf(_registrationId != value,
                   () => { _registrationId = value; });
        }

        public string Licencee {
            get => _licencee;
            set => NotifyIf(_licencee != value,
                () => { _licencee = value; });
        }

        public string Description {
            get => _description;
            set => NotifyIf(_description != value,
                () => { _description = value; });
        }

        public string Identifier {
            get => _identifier;
            set => NotifyIf(_identifier != value,
                () => { _identifier = value; });
        }

        public RegistrationMethod RegistrationMethod {
            get => _registrationMethod;
            set => NotifyIf(_registrationMethod != value,
                () => { _registrationMethod = value; });
        }

        public bool AllowLogout {
            get => _allowLogout;
            set => NotifyIf(_allowLogout != value,
                () => { _allowLogout = value; });
        }

        public DateTime LastServiceSynchronizationTimepoint {
            get => _lastServiceSynchronizationTimepoint;
            set => NotifyIf(_lastServiceSynchronizationTimepoint != value,
                () => { _lastServiceSynchronizationTimepoint = value; });
        }

        public bool RemarksFileNotFound {
            get => _remarksFileNotFound;
            set => NotifyIf(_remarksFileNotFound != value,
                () => { _remarksFileNotFound = value; });
        }

        /// <summary>
        /// Set together with RemarksFileNotFound from the constructor's two remarks-file flags,
        /// which arrive in the reverse order to these fields.
        /// </summary>
        public bool RemarksFileIncompatible { 
            get => _remarksFileIncompatible;
            set => NotifyIf(_remarksFileIncompatible != value,
                () => { _remarksFileIncompatible = value; }); 
        }

        public DateTime RegistrationTime {
            get => _registrationTime;
            set => NotifyIf(_registrationTime != value,
                () => { _registrationTime = value; });
        }

        public string RegistrationTimeText {
            // Formatted from the stored time on every read by the ToLiteralDateTimeString
            // extension.
            get { return _registrationTime.ToLiteralDateTimeString(); }
        }

        /// <summary>
        /// Return the registrations primary key as short string for displaying on the registration screen, so a customer can report the 
        /// id if something goes wrong.
        /// </summary>
        /// <returns>The visible identifier used on registration screen.</returns>
        public string VisibleRegistrationId { get { return _registrationId.GetFirstFragment(); } }

        /// <summary>
        /// Return the identifier text that describes the registration. If the registration method is Code, the text tells so and adds
        /// the description, or the obfuscated identifier when there is no description.
        /// </summary>
        /// <returns>The identifier text.</returns>
        public string IdentifierText {
            get {
                // Only code registrations get the composed text; every other method shows the
                // identifier unchanged.
                if(RegistrationMethod == Registration.Enums.RegistrationMethod.Code) {
                    var result = new System.Text.StringBuilder();
                    result.Append(Properties.Resources.RegisteredWithCode);

                    // A description that is empty or only whitespace counts as absent, so the
                    // identifier is shown in its place.
                    if (!String.IsNullOrWhiteSpace(Description)) {
                        // For example, a description "Office" gives the RegisteredWithCode
                        // resource text followed by " (Office)".
                        result.Append($" ({Description})");
                    }
                    else {
                        result.Append($" ({Identifier.Obfuscate(3, 3)})");
                    }

                    return result.ToString();
                }
                else {
                    return Identifier;
                }
            }
        }

        public ViewModel(Guid registrationId, string licencee, string description, string identifier, 
                         RegistrationMethod registrationMethod, bool allowLogout, DateTime registrationTime, DateTime lastServiceSynchronizationTimepoint,
                         bool isRemarksFileNotFound, bool isRemarksFileIncompatible) {

            // Fields are assigned directly rather than through the property setters.
            _registrationId = registrationId;

            _licencee = licencee;
            _description = description;
            _identifier = identifier;

            _registrationMethod = registrationMethod;
            _allowLogout = allowLogout;
            _registrationTime = registrationTime;

            _lastServiceSynchronizationTimepoint = lastServiceSynchronizationTimepoint;
            _remarksFileIncompatible = isRemarksFileIncompatible;
            _remarksFileNotFound = isRemarksFileNotFound;
        }

        private Guid _registrationId;
        private string _licencee;
        private string _description;
        private string _identifier;
        private RegistrationMethod _registrationMethod;
        private bool _allowLogout;
        private DateTime _lastServiceSynchronizationTimepoint;
        private bool _remarksFileNotFound;
        private bool _remarksFileIncompatible;
        private DateTime _registrationTime;
    }

}
