/*
 * Resolve messages of current remarks, each with its own Guid key and the time it was viewed.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ResolveMessages")]
  public class ResolveMessageDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }

    [Column("RemarkId")]
    public Guid RemarkId { get; set; }

    [Column("ViewedAt")]
    public DateTime ViewedAt { get; set; }
  }
}
