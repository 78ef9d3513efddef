/*
 * History remark rows keyed by HistoryId; RemarkId is an ordinary column here, so one remark can
 * have many history rows.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarksHistory")]
  public class RemarkHistoryDatabaseModel : RemarkBaseDatabaseModel
  {
    [PrimaryKey]
    [Column("HistoryId")]
    public Guid HistoryId { get; set; }

    [Column("RemarkId")]
    public override Guid RemarkId { get; set; }

    [Column("ShowStatusFirst")]
    public bool ShowStatusFirst { get; set; }
  }
}
