/*
 * Stores a code and label per registration, keyed by RegistrationId so each registration has at
 * most one row.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CodeRegistrations")]
  public class CodeRegistrationDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("Code")]
    public string Code { get; set; }

    [Column("Label")]
    public string Label { get; set; }
  }
}
