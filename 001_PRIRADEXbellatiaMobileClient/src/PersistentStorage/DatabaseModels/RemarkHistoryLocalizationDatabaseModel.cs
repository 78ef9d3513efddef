/*
 * Localized reason and message texts for history remarks, linked by HistoryRemarkId; one parent
 * may have several rows, each with its own Guid key.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkHistoryLocalizations")]
  public class RemarkHistoryLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("HistoryRemarkId")]
    public Guid HistoryRemarkId { get; set; }

    [Column("Reason")]
    public string Reason { get; set; }

    [Column("Message")]
    public string Message { get; set; }
  }
}
