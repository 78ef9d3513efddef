/*
 * Localized message text for history status updates, linked by StatusUpdateHistoryId; key and
 * culture come from the base.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("StatusUpdateHistoryLocalizations")]
  public class StatusUpdateHistoryLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("StatusUpdateHistoryId")]
    public Guid StatusUpdateHistoryId { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
