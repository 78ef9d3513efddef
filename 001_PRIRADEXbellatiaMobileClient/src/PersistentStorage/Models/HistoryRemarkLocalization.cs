/*
 * Stores one culture's reason and message text for an archived remark as its own database row, and
 * re-saves it with isNew false whenever a setter raises a change.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Helpers;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
	public class HistoryRemarkLocalization : RemarkLocalizationBase, IDatabaseObject {
		private Guid _historyRemarkId;

		#region Public-Properties

		public Guid HistoryRemarkId {
			get => _historyRemarkId;
			set => NotifyIf(_historyRemarkId != value, () => _historyRemarkId = value);
		}

		#endregion

		#region Constructor

		public HistoryRemarkLocalization (
			Guid id,
			Guid historyRemarkId,
            String culture, 
			String reason,
			String message
		) : base (
            id, 
            culture, 
			reason, 
			message
		) {
			// The save subscription is added after the field is set, so constructing the object
			// writes nothing.
			_historyRemarkId = historyRemarkId;

			PropertyChanged += async (sender, args) => await SaveToDatabase (false);
		}

		#endregion

		#region Public-Methods

		public async Task SaveToDatabase(Boolean isNew) {
			await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkLocalizationDatabaseModel(), isNew);
		}

		public async Task RemoveFromDatabase() {
			await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkLocalizationDatabaseModel());
		}

		#endregion

		#region Private-Methods

		/// <summary>
		/// The row holds the base class's Id, Culture, Reason and Message together with the parent
		/// remark id.
		/// </summary>
		private RemarkHistoryLocalizationDatabaseModel GenerateRemarkLocalizationDatabaseModel() {
			return new RemarkHistoryLocalizationDatabaseModel {
				Id = Id,
				HistoryRemarkId = _historyRemarkId,
				Culture = Culture,
				Message = Message,
				Reason = Reason
			};
		}

		#endregion
	}
}
