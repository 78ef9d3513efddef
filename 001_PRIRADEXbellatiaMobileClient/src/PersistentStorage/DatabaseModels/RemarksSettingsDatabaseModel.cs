/*
 * Per-registration remark settings, one row per RegistrationId, holding the history expiration
 * offset as an int.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarksSettings")]
  public class RemarksSettingsDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("HistoryExpirationOffset")]
    public int HistoryExpirationOffset { get; set; }
  }
}
