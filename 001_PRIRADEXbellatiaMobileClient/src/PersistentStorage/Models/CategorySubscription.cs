/*
 * Ties a category id to a registration, with an IsForced flag and a source, and keeps that row in
 * the database current. Each setter hands its change test and its assignment to NotifyIf. The
 * PropertyChanged handler wired in the constructor writes the whole object back as an update. Save
 * and remove both build a model from the current field values.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a subscription for a specific category id 
    public class CategorySubscription : NotifyProperty, IDatabaseObject
    {
        private string _categoryId;
        private Guid _registrationId;
        private bool _isForced;
        private CategorySubscriptionSource _source;

        public string CategoryId
        {
            get
            {
                return _categoryId;
            }
            set
            {
                // String != compares by value, so assigning an equal string does not count as a
                // change.
                NotifyIf(_categoryId != value, () => _categoryId = value);
            }
        }

        public Guid RegistrationId
        {
            get
            {
                return _registrationId;
            }
            set
            {
                NotifyIf(_registrationId != value, () => _registrationId = value);
            }
        }

        public bool IsForced
        {
            get
            {
                return _isForced;
            }
            set
            {
                NotifyIf(_isForced != value, () => _isForced = value);
            }
        }

        public CategorySubscriptionSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Enum values are compared by their numeric value.
                NotifyIf(_source != value, () => _source = value);
            }
        }

        public CategorySubscription(string categoryId, Guid registrationId, bool isForced, CategorySubscriptionSource source)
        {
            _categoryId = categoryId;
            _registrationId = registrationId;
            _isForced = isForced;
            _source = source;

            // Subscribed after the fields are assigned directly rather than through the setters,
            // so construction alone writes nothing to the database.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //saves this object in the database
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCategorySubscriptionDatabaseModel(), isNew);
        }

        //removes this object from the database
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCategorySubscriptionDatabaseModel());
        }

        private CategorySubscriptionDatabaseModel GenerateCategorySubscriptionDatabaseModel()
        {
            // Source is stored as its enum's underlying integer, so renumbering
            // CategorySubscriptionSource members would change the meaning of rows already stored.
            return new CategorySubscriptionDatabaseModel
            {
                CategoryId = _categoryId,
                RegistrationId = _registrationId,
                IsForced = _isForced,
                Source = (int)_source
            };
        }
    }
}
