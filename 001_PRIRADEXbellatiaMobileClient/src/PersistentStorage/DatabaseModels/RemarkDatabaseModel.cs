/*
 * Current remark rows; overriding RemarkId as the primary key allows one row per remark, unlike
 * the history table.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("Remarks")]
  public class RemarkDatabaseModel : RemarkBaseDatabaseModel
  {
    [PrimaryKey]
    [Column("RemarkId")]
    public override Guid RemarkId { get; set; }

    [Column("RequiredConfirmation")]
    public int RequiredConfirmation { get; set; }
  }
}
