/*
 * Localized message text for status updates, linked by StatusUpdateId; key and culture are
 * inherited.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("StatusUpdateLocalizations")]
  public class StatusUpdateLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("StatusUpdateId")]
    public Guid StatusUpdateId { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
