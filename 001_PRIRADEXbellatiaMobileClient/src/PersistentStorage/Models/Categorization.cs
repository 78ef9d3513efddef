/*
 * Common base for the nodes of the category tree, such as single categories and category groups.
 * It carries the id, the owning registration, the parent id and the timestamps as notifying
 * properties. Derived classes must supply how a node is saved to and removed from the database.
 * Type is set once by the derived constructor, and code elsewhere switches on it before casting to
 * the concrete class.
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public abstract class Categorization : NotifyProperty, IDatabaseObject
    {
        #region Instance Variables
        private string _id;
        private Guid _registrationId;
        private string _parentId;
        private DateTime _createdOn;
        private DateTime _updatedOn;
        #endregion

        #region Properties
        public string Id
        {
            get => _id;
            set => NotifyIf(_id != value, () => _id = value);
        }

        public Guid RegistrationId
        {
            get => _registrationId;
            set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public string ParentId
        {
            get => _parentId;
            set => NotifyIf(_parentId != value, () => _parentId = value);
        }

        public DateTime CreatedOn
        {
            get => _createdOn;
            set => NotifyIf(_createdOn != value, () => _createdOn = value);
        }

        public DateTime UpdatedOn
        {
            get => _updatedOn;
            set => NotifyIf(_updatedOn != value, () => _updatedOn = value);
        }

        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification, unlike the other
        /// properties.
        /// </summary>
        public CategorizationType Type { get; set; }
        #endregion

        #region Constructors & Destructor
        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged fires during construction;
        /// Category, for example, passes CategorizationType.Category as the type.
        /// </summary>
        protected Categorization(string id, Guid registrationId, string parentId, DateTime createdOn, DateTime updatedOn, CategorizationType type)
        {
            _id = id;
            _registrationId = registrationId;
            _parentId = parentId;
            _createdOn = createdOn;
            _updatedOn = updatedOn;
            Type = type;
        }
        #endregion

        #region Database Functions
        /// <summary>
        /// isNew tells the implementation whether to insert the row or update an existing one;
        /// Category forwards it unchanged to its localizations and its own row.
        /// </summary>
        public abstract Task SaveToDatabase(bool isNew);
        public abstract Task RemoveFromDatabase();
        #endregion
    }
}
