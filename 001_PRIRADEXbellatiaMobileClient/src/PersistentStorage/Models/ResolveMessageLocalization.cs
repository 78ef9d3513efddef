/*
 * Holds one culture's message text for a resolve message, linked to it by ResolveMessageId, and
 * saves itself. The constructor stores the values without notifications and then hooks
 * PropertyChanged, so each later change to the parent id or message runs an update save.
 * ResolveMessage also saves it, both in its own SaveToDatabase loop and through its Localizations
 * dictionary handlers.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class ResolveMessageLocalization : Localization, IDatabaseObject
    {
        private Guid _resolveMessageId;
        private string _message;

        public Guid ResolveMessageId
        {
            get => _resolveMessageId;
            set => NotifyIf(_resolveMessageId != value, () => _resolveMessageId = value);
        }

        public string Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

        public ResolveMessageLocalization(Guid id, Guid resolveMessageId, string culture, string message) : base(id, culture)
        {
            _resolveMessageId = resolveMessageId;
            _message = message;

            // Always saves with isNew false. The first save with true comes from the owner's
            // ItemAdded handler or from a save of the owner.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateResolveMessageLocalizationDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateResolveMessageLocalizationDatabaseModel());
        }


        /// <summary>
        /// The model combines Id and Culture from the Localization base with the parent id and the
        /// message. Removal sends the same model, built from the current values.
        /// </summary>
        private ResolveMessageLocalizationDatabaseModel GenerateResolveMessageLocalizationDatabaseModel()
        {
            return new ResolveMessageLocalizationDatabaseModel()
            {
                Id = Id,
                ResolveMessageId = _resolveMessageId,
                Culture = Culture,
                Message = _message
            };
        }
    }
}
