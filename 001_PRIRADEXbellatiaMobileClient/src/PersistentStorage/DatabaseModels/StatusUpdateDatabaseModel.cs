/*
 * Status updates of current remarks, linked by RemarkId on top of the inherited columns.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("StatusUpdates")]
  public class StatusUpdateDatabaseModel : StatusUpdateBaseDatabaseModel
  {
    [Column("RemarkId")]
    public Guid RemarkId { get; set; }
  }
}
