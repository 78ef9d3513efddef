/*
 * Two abstract column sets that sqlite-net maps into each derived table: one for categories and
 * category groups, and one for their localizations, which also inherit the Guid key and culture.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  public abstract class CategorizationDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public string Id { get; set; }

    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    /// <summary>
    /// MaxLength only shapes the declared column type; SQLite itself does not reject longer
    /// strings.
    /// </summary>
    [Column("ParentId")]
    [MaxLength(36)]
    public string ParentId { get; set; }

    [Column("CreatedOn")]
    public DateTime CreatedOn { get; set; }

    [Column("UpdatedOn")]
    public DateTime UpdatedOn { get; set; }
  }

  public abstract class CategorizationLocalizationDatabaseModel : LocalizationDatabaseModel
  {
    [Column("SourceId")]
    public string SourceId { get; set; }

    [Column("Caption")]
    public string Caption { get; set; }

    [Column("Description")]
    public string Description { get; set; }
  }
}
