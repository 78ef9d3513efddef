/*
 * Holds one culture's localized message for a status update history entry and keeps the stored
 * copy in step with it. Each setter goes through NotifyIf, and the PropertyChanged handler
 * attached in the constructor saves the record with isNew false. Callers use SaveToDatabase(true)
 * for the first insert and RemoveFromDatabase to delete.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class HistoryStatusUpdateLocalization : Localization, IDatabaseObject
    {
        private Guid _statusUpdateHistoryId;
        public Guid StatusUpdateHistoryId
        {
            get => _statusUpdateHistoryId;
            set => NotifyIf(_statusUpdateHistoryId != value, () => _statusUpdateHistoryId = value);
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

        public HistoryStatusUpdateLocalization(Guid id, Guid statusUpdateHistoryId, string culture, string message)
            : base(id, culture)
        {
            // Backing fields are set directly, not through the properties, so building an instance
            // does not pass through NotifyIf.
            _statusUpdateHistoryId = statusUpdateHistoryId;
            _message = message;

            PropertyChanged += async (sender, args) =>
            {
                await SaveToDatabase(false);
            };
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
        /// Builds a new model on each call from the current field values, including Id and Culture
        /// from the base class, so save and remove each send the state at the moment of the call.
        /// </summary>
        private StatusUpdateHistoryLocalizationDatabaseModel GenerateStatusUpdateLocalizationDatabaseModel()
        {
            return new StatusUpdateHistoryLocalizationDatabaseModel
            {
                Id = Id,
                StatusUpdateHistoryId = _statusUpdateHistoryId,
                Culture = Culture,
                Message = _message
            };
        }
    }
}
