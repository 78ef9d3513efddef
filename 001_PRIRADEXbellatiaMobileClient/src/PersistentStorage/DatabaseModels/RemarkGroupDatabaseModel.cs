/*
 * Keyed by RegistrationId, not Id, so each registration holds one group row while one group Id may
 * repeat across registrations.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkGroups")]
  public class RemarkGroupDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("Id")]
    public Guid Id { get; set; }

    [Column("CustomerId")]
    public string CustomerId { get; set; }

    [Column("Licencee")]
    public string Licencee { get; set; }
  }
}
