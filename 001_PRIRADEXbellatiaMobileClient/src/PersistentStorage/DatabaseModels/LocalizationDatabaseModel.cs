/*
 * Abstract base for the localization tables: a caller-supplied Guid key plus a culture string.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  public abstract class LocalizationDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("Culture")]
    public string Culture { get; set; }
  }
}
