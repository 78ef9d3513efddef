/*
 * Localized message text for history resolve messages, linked by ResolveMessageHistoryId; key and
 * culture come from the base.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ResolveMessageHistoryLocalizations")]
  public class ResolveMessageHistoryLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("ResolveMessageHistoryId")]
    public Guid ResolveMessageHistoryId { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
