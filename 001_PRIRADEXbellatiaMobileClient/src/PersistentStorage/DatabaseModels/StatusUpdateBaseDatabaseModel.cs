/*
 * Abstract base for status update rows: a caller-supplied Guid key and the time viewed.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  public abstract class StatusUpdateBaseDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("ViewedAt")]
    public DateTime ViewedAt { get; set; }
  }
}
