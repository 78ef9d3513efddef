/*
 * Status updates of history remarks, linked by HistoryRemarkId; OriginStatusUpdateId is a second
 * Guid stored beside the inherited key.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("StatusUpdateHistory")]
  public class StatusUpdateHistoryDatabaseModel : StatusUpdateBaseDatabaseModel
  {
    [Column("HistoryRemarkId")]
    public Guid HistoryRemarkId { get; set; }

    [Column("OriginStatusUpdateId")]
    public Guid OriginStatusUpdateId { get; set; }
  }
}
