/*
 * A leaf node of the category tree with a hidden flag and a dictionary of localizations. Each
 * property change saves the category, and with it every localization, with isNew false.
 * AddEventHandler ties additions, updates and removals in the localization dictionary to the
 * matching database calls on each localization. Saving writes the localizations before the
 * category row, while removal deletes the category row first and the localizations after it.
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class Category : Categorization
    {
        #region Instance Variables
        /// <summary>
        /// Starts empty and has no handlers until AddEventHandler is called.
        /// </summary>
        private ConcurrentObservableDictionary<Guid, CategoryLocalization> _localizations;
        private bool _isHidden;
        #endregion

        #region Properties
        public ConcurrentObservableDictionary<Guid, CategoryLocalization> Localizations
        {
            get => _localizations;
            // Assigning a new dictionary counts as a property change, which triggers a save.
            // Handlers attached earlier stay on the old dictionary until AddEventHandler is called
            // again.
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => NotifyIf(_isHidden != value, () => _isHidden = value);
        }
        #endregion

        #region Constructor & Destructor
        public Category(string id, Guid registrationId, string parentId, DateTime createdOn, DateTime updatedOn, bool isHidden)
            : base(id, registrationId, parentId, createdOn, updatedOn, CategorizationType.Category)
        {
            _isHidden = isHidden;
            _localizations = new ConcurrentObservableDictionary<Guid, CategoryLocalization>();
            // Subscribed after the fields are set, so construction saves nothing. Setting
            // IsHidden, Localizations or any base property later rewrites the row and every
            // localization.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Attaches handlers to the current Localizations instance only; each call adds another
        /// subscription.
        /// </summary>
        public void AddEventHandler()
        {
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;
        }

        public void RemoveEventHandler()
        {
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;
        }
        #endregion

        #region Database Functions
        /// <summary>
        /// Each localization receives the same isNew flag as the category, so SaveToDatabase(true)
        /// inserts all of them as well.
        /// </summary>
        public override async Task SaveToDatabase(bool isNew)
        {
            foreach (var (_, localization) in Localizations)
                await localization.SaveToDatabase(isNew);

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCategoryDatabaseModel(), isNew);
        }

        /// <summary>
        /// Deletes the category row first and then each localization present in the dictionary at
        /// that moment.
        /// </summary>
        public override async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCategoryDatabaseModel());

            foreach (var (_, localization) in Localizations)
                await localization.RemoveFromDatabase();
        }

        private async void Localizations_ItemAdded(object sender, CategoryLocalization localization)
        {
            await localization.SaveToDatabase(true);
        }

        private async void Localizations_ItemUpdated(object sender, CategoryLocalization localization)
        {
            await localization.SaveToDatabase(false);
        }

        private async void Localizations_ItemRemoved(object sender, CategoryLocalization localization)
        {
            await localization.RemoveFromDatabase();
        }

        /// <summary>
        /// Built from the current property values on every call; Type and the localizations are not
        /// part of this row.
        /// </summary>
        private CategoryDatabaseModel GenerateCategoryDatabaseModel()
        {
            return new CategoryDatabaseModel
            {
                Id = Id,
                RegistrationId = RegistrationId,
                CreatedOn = CreatedOn,
                UpdatedOn = UpdatedOn,
                ParentId = ParentId,
                Hidden = IsHidden
            };
        }
        #endregion
    }
}
