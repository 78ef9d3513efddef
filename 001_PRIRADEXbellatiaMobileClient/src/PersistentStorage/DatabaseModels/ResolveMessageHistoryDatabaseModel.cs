/*
 * Resolve messages of history remarks, linked by HistoryRemarkId; each row has its own Guid key
 * and viewed time.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ResolveMessageHistory")]
  public class ResolveMessageHistoryDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("HistoryRemarkId")]
    public Guid HistoryRemarkId { get; set; }

    [Column("ViewedAt")]
    public DateTime ViewedAt { get; set; }
  }
}
