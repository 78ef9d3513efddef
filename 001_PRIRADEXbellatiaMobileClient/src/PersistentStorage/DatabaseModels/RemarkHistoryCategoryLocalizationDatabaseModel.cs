/*
 * Localized captions for history category rows, joined through CategoryHistoryId; the Guid key and
 * culture come from the base.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkHistoryCategoryLocalizations")]
  public class RemarkHistoryCategoryLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("CategoryHistoryId")]
    public Guid CategoryHistoryId { get; set; }

    [Column("Caption")]
    public string Caption { get; set; }
  }
}
