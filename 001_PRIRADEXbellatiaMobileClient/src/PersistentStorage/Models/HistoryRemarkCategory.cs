/*
 * Links one archived remark to a category id and keeps that link's localizations in the local
 * database. Each raised setter change re-saves the category with isNew false through the
 * constructor's PropertyChanged subscription. Between AddEventHandler and RemoveEventHandler, each
 * added, updated or removed localization is written individually. Saving writes the localizations
 * before the category row, and removal deletes the row first and then the localizations.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models {
	public class HistoryRemarkCategory : NotifyProperty, IDatabaseObject {
		private Guid _categoryHistoryId;
		private Guid _historyRemarkId;
		private String _categoryId;
		private DatabaseObjectConcurrentObservableDictionary<Guid, RemarkHistoryCategoryLocalization> _localizations;

		#region Public-Properties

		public Guid CategoryHistoryId {
			get => _categoryHistoryId;
			set => NotifyIf(_categoryHistoryId != value, () => _categoryHistoryId = value);
		}

		public Guid HistoryRemarkId {
			get => _historyRemarkId;
			set => NotifyIf(_historyRemarkId != value, () => _historyRemarkId = value);
		}

		public String CategoryId {
			get => _categoryId;
			set => NotifyIf(_categoryId != value, () => _categoryId = value);
		}

		/// <summary>
		/// Replacing the dictionary leaves the item handlers on the old instance, so unsubscribe
		/// before swapping and resubscribe after.
		/// </summary>
		public DatabaseObjectConcurrentObservableDictionary<Guid, RemarkHistoryCategoryLocalization> Localizations {
			get => _localizations;
			set => NotifyIf(_localizations != value, () => _localizations = value);
		}

		#endregion

		#region Constructor

		public HistoryRemarkCategory(
			Guid categoryHistoryId,
			Guid historyRemarkId,
			String categoryId
		) {
			// Direct field assignment, with the subscription added last, means constructing the
			// object writes nothing.
			_categoryHistoryId = categoryHistoryId;
			_historyRemarkId = historyRemarkId;
			_categoryId = categoryId;

			_localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkHistoryCategoryLocalization>();

			PropertyChanged += async (sender, args) => await SaveToDatabase (false);
		}

		#endregion

		#region Eventhandler

		public void AddEventHandler() {
			Localizations.ItemAdded += Localizations_ItemAdded;
			Localizations.ItemUpdated += Localizations_ItemUpdated;
			Localizations.ItemRemoved += Localizations_ItemRemoved;
		}

		public void RemoveEventHandler() {
			Localizations.ItemAdded -= Localizations_ItemAdded;
			Localizations.ItemUpdated -= Localizations_ItemUpdated;
			Localizations.ItemRemoved -= Localizations_ItemRemoved;
		}

		#endregion

		#region Public-Methods

		/// <summary>
		/// A re-save triggered by a property change also rewrites every localization, passing isNew
		/// false to each.
		/// </summary>
		public async Task SaveToDatabase(Boolean isNew) {
			foreach (var localization in Localizations) {
				await localization.Value.SaveToDatabase(isNew);
			}

			await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
		}

		public async Task RemoveFromDatabase() {
			await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

			foreach (var localization in Localizations) {
				await localization.Value.RemoveFromDatabase();
			}
		}

		#endregion

		#region Eventhandler

		/// <summary>
		/// The raiser does not wait for these async void writes; additions use isNew true and
		/// updates use false.
		/// </summary>
		private async void Localizations_ItemAdded(Object sender, RemarkHistoryCategoryLocalization localization) {
			await localization.SaveToDatabase(true);
		}

		private async void Localizations_ItemUpdated(Object sender, RemarkHistoryCategoryLocalization localization) {
			await localization.SaveToDatabase(false);
		}

		private async void Localizations_ItemRemoved(Object sender, RemarkHistoryCategoryLocalization localization) {
			await localization.RemoveFromDatabase();
		}

		#endregion

		#region Private-Methods

		/// <summary>
		/// Only the identifiers are stored in this row; the localizations are saved by their own
		/// objects.
		/// </summary>
		private RemarkHistoryCategoryDatabaseModel GenerateDatabaseModel() {
			return new RemarkHistoryCategoryDatabaseModel {
				CategoryHistoryId = _categoryHistoryId,
				HistoryRemarkId = _historyRemarkId,
				CategoryId = _categoryId,
			};
		}

		#endregion
	}
}
