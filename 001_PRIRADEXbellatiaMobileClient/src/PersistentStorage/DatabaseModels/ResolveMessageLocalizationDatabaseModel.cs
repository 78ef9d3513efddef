/*
 * Localized message text for resolve messages, linked by ResolveMessageId, with key and culture
 * inherited.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ResolveMessageLocalizations")]
  public class ResolveMessageLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("ResolveMessageId")]
    public Guid ResolveMessageId { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
