/*
 * Holds one culture's message text for an archived resolve message and stores it as its own
 * database row, keyed by Id and linked to its parent through ResolveMessageHistoryId. Any setter
 * change re-saves the row with isNew false.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Helpers;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class HistoryResolveMessageLocalization : Localization, IDatabaseObject {
		private Guid _resolveMessageHistoryId;
        /// <summary>
        /// Kept in this class because the base Localization constructor receives only the id and
        /// the culture.
        /// </summary>
        private String _message;

		#region Public-Properties

		public Guid ResolveMessageHistoryId {
			get => _resolveMessageHistoryId;
			set => NotifyIf(_resolveMessageHistoryId != value, () => _resolveMessageHistoryId = value);
		}

        public String Message {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

		#endregion

		#region Constructor

		public HistoryResolveMessageLocalization (
			Guid id,
			Guid resolveMessageHistoryId,
            String culture,
            String message
		) : base (
            id, 
            culture
        ) {
			// The subscription is attached after the fields are set, so creating the object writes
			// nothing.
			_resolveMessageHistoryId = resolveMessageHistoryId;
            _message = message;

			PropertyChanged += async (sender, args) => await SaveToDatabase (false);
		}

		#endregion

		#region Public-Methods

		public async Task SaveToDatabase(Boolean isNew) {
			await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateResolveMessageLocalizationDatabaseModel(), isNew);
		}

		public async Task RemoveFromDatabase() {
			await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateResolveMessageLocalizationDatabaseModel());
		}

		#endregion

		#region Private-Methods

		/// <summary>
		/// The row carries the base Id and Culture plus this class's parent id and message.
		/// </summary>
		private ResolveMessageHistoryLocalizationDatabaseModel GenerateResolveMessageLocalizationDatabaseModel() {
			return new ResolveMessageHistoryLocalizationDatabaseModel {
				Id = Id,
				ResolveMessageHistoryId = _resolveMessageHistoryId,
				Culture = Culture,
				Message = _message
			};
		}

		#endregion
	}
}
