/*
 * Localized reason and message texts for current remarks, linked by RemarkId; several rows may
 * share one remark, each with its own Guid key.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkLocalizations")]
  public class RemarkLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("RemarkId")]
    public Guid RemarkId { get; set; }

    [Column("Reason")]
    public string Reason { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
