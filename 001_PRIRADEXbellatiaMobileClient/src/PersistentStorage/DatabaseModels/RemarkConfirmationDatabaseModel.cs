/*
 * Maps confirmation records for remark fragments per registration. Each row has its own Guid key,
 * so several rows may share one remark and fragment. FragmentType, State and Type are stored as
 * ints, and three timestamps record when it was affected, displayed and read.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkConfirmations")]
  public class RemarkConfirmationDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("RemarkId")]
    public Guid RemarkId { get; set; }

    [Column("FragmentType")]
    public int FragmentType { get; set; }

    [Column("FragmentId")]
    public string FragmentId { get; set; }

    [Column("State")]
    public int State { get; set; }

    [Column("Type")]
    public int Type { get; set; }

    [Column("AffectedTimestamp")]
    public DateTime AffectedTimestamp { get; set; }

    [Column("DisplayedTimestamp ")]
    public DateTime DisplayedTimestamp { get; set; }

    [Column("ReadTimestamp ")]
    public DateTime ReadTimestamp { get; set; }
  }
}
