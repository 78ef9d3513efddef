/*
 * Describes a registration: method, source and status as ints, device description, whether logout
 * is allowed, the group id as a string, and registration time and support address. RegistrationId
 * is the key, so one row per registration.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkGroupRegistrations")]
  public class RemarkGroupRegistrationDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("RegistrationMethod")]
    public int RegistrationMethod { get; set; }

    [Column("RegistrationSource")]
    public int RegistrationSource { get; set; }

    [Column("RegistrationStatus")]
    public int RegistrationStatus { get; set; }

    [Column("DeviceDescription")]
    public string DeviceDescription { get; set; }

    [Column("AllowLogout")]
    public bool AllowLogout { get; set; }

    /// <summary>
    /// The length of 36 only shapes the declared column type; SQLite stores longer strings without
    /// complaint.
    /// </summary>
    [Column("RemarkGroupId")]
    [MaxLength(36)]
    public string RemarkGroupId { get; set; }

    [Column("RegisteredOn")]
    public DateTime RegisteredOn { get; set; }

    [Column("SupportEmailAddress")]
    public string SupportEmailAddress { get; set; }
  }
}
