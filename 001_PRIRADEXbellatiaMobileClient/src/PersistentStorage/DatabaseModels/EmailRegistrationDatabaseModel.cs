/*
 * Stores the e-mail address, region and verification token of a registration; RegistrationId is
 * the key, so each registration holds one row.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("EmailRegistrations")]
  public class EmailRegistrationDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("EmailAddress")]
    public string EmailAddress { get; set; }

    [Column("Region")]
    public string Region { get; set; }

    [Column("VerificationToken")]
    public string VerificationToken { get; set; }
  }
}
