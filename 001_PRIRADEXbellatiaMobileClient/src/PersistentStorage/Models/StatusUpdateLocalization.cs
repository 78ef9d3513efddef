/*
 * Holds one culture's message text for a status update, linked to it by StatusUpdateId, and saves
 * itself. Values are stored in the constructor without notifications before PropertyChanged is
 * hooked, so only later changes to the parent id or message start an update save. The owning
 * StatusUpdate also saves it, in its SaveToDatabase loop and through its Localizations dictionary
 * handlers.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class StatusUpdateLocalization : Localization, IDatabaseObject
    {
        private Guid _statusUpdateId;
        private string _message;
        public Guid StatusUpdateId
        {
            get => _statusUpdateId;
            set => NotifyIf(_statusUpdateId != value, () => _statusUpdateId = value);
        }
        public string Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

        public StatusUpdateLocalization(Guid id, Guid statusUpdateId, string culture, string message) : base(id, culture)
        {
            _statusUpdateId = statusUpdateId;
            _message = message;
            // Always passes isNew false. The insert with true comes from the owner's ItemAdded
            // handler or from a save of the owner.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateStatusUpdateLocalizationDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateStatusUpdateLocalizationDatabaseModel());
        }


        /// <summary>
        /// The model joins Id and Culture from the Localization base with the parent id and the
        /// message. Removal sends the same model built from the current values.
        /// </summary>
        private StatusUpdateLocalizationDatabaseModel GenerateStatusUpdateLocalizationDatabaseModel()
        {
            return new StatusUpdateLocalizationDatabaseModel()
            {
                Id = Id,
                StatusUpdateId = _statusUpdateId,
                Culture = Culture,
                Message = _message
            };
        }
    }
}
