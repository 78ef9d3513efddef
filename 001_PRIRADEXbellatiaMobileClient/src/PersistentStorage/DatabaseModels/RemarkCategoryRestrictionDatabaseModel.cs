/*
 * Pairs a RemarkId with a string CategoryId under its own Guid key, so one remark may have several
 * restriction rows.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkCategoryRestrictions")]
  public class RemarkCategoryRestrictionDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("RemarkId")]
    public Guid RemarkId { get; set; }

    [Column("CategoryId")]
    public string CategoryId { get; set; }
  }
}
