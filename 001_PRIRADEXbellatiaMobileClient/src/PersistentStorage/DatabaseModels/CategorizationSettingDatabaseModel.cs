/*
 * Maps categorization timestamps per registration; RegistrationId is the primary key, so each
 * registration has at most one row.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CategorizationSettings")]
  public class CategorizationSettingDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("LastHierarchySynchronizationTimestamp")]
    public DateTime LastHierarchySynchronizationTimestamp { get; set; }

    [Column("StatusDeterminationTimestamp")]
    public DateTime StatusDeterminationTimestamp { get; set; }
  }
}
