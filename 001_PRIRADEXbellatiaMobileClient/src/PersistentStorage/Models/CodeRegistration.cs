/*
 * Holds a code-method registration (registration id, code, label) and persists it. Any
 * PropertyChanged on the object triggers an update save, and save and remove each build a database
 * model from the current fields.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a registration using the code method
    public class CodeRegistration : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        private string _code;
        private string _label;

        public Guid RegistrationId
        {
            get
            {
                return _registrationId;
            }
            // The setter is private, so callers outside the class cannot change RegistrationId. It
            // keeps the constructor's value and goes into every model built here.
            private set
            {
                NotifyIf(_registrationId != value, () => _registrationId = value);
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                // A Code or Label that differs from the current value goes through NotifyIf. The
                // handler wired in the constructor then re-saves the row with isNew false.
                NotifyIf(_code != value, () => _code = value);
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                NotifyIf(_label != value, () => _label = value);
            }
        }

        public CodeRegistration(Guid registrationId, string code, string label)
        {
            _registrationId = registrationId;
            _code = code;
            _label = label;

            // Wired after the fields are assigned directly, so creating the object writes nothing
            // to the database.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //saves this object in the database
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCodeRegistrationDatabaseModel(), isNew);
        }

        //removes this object from the database
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCodeRegistrationDatabaseModel());
        }

        /// <summary>
        /// Copies the fields one for one, with no conversion.
        /// </summary>
        private CodeRegistrationDatabaseModel GenerateCodeRegistrationDatabaseModel()
        {
            return new CodeRegistrationDatabaseModel
            {
                RegistrationId = _registrationId,
                Code = _code,
                Label = _label
            };
        }
    }
}
