/*
 * Tracks one remarks file per registration, since RegistrationId is the key: its path, end of
 * validity, modification and update times, version string and an int of flags.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarksFiles")]
  public class RemarksFileDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("FilePath")]
    public string FilePath { get; set; }

    [Column("ExpiredValidityTimepoint")]
    public DateTime ExpiredValidityTimepoint { get; set; }

    [Column("LastModified")]
    public DateTime LastModified { get; set; }

    [Column("LastUpdate")]
    public DateTime LastUpdate { get; set; }

    [Column("Version")]
    public string Version { get; set; }

    [Column("Flags")]
    public int Flags { get; set; }
  }
}
