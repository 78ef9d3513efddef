/*
 * Maps category subscriptions; the key is CategoryId alone, so one category id holds at most one
 * row, whatever its RegistrationId.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CategorySubscriptions")]
  public class CategorySubscriptionDatabaseModel
  {
    [PrimaryKey]
    [Column("CategoryId")]
    public string CategoryId { get; set; }

    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("Forced")]
    public bool IsForced { get; set; }

    [Column("Source")]
    public int Source { get; set; }
  }
}
