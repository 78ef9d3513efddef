/*
 * Concrete base for remark date-time rows with no Table attribute of its own; its subclasses name
 * the tables. Each value points to a source Guid and a fragment number.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  public class RemarkDateTimeBaseDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("SourceId")]
    public Guid SourceId { get; set; }

    [Column("SourceFragment")]
    public int SourceFragment { get; set; }

    [Column("UtcValue")]
    public DateTime UtcValue { get; set; }

    [Column("Localization")]
    public int Localization { get; set; }

    [Column("IsVisible")]
    public bool IsVisible { get; set; }
  }
}
