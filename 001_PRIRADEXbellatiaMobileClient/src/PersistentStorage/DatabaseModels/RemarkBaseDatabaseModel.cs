/*
 * Shared columns for current and history remark rows; each subclass overrides RemarkId to choose
 * whether it is the primary key.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  public abstract class RemarkBaseDatabaseModel
  {
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("LastUpdate")]
    public DateTime LastUpdate { get; set; }

    public abstract Guid RemarkId { get; set; }

    [Column("ViewedAt")]
    public DateTime ViewedAt { get; set; }
  }
}
