/*
 * Links history remarks to string CategoryIds, one row per CategoryHistoryId, so a history remark
 * can carry several categories.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkHistoryCategories")]
  public class RemarkHistoryCategoryDatabaseModel
  {
    [PrimaryKey]
    [Column("CategoryHistoryId")]
    public Guid CategoryHistoryId { get; set; }

    [Column("HistoryRemarkId")]
    public Guid HistoryRemarkId { get; set; }

    [Column("CategoryId")]
    public string CategoryId { get; set; }
  }
}
