/*
 * Maps logged errors, one row per Guid Id that the caller supplies. The exception's type, message
 * and object are kept only as strings, so a row cannot be turned back into a live exception.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ErrorLog")]
  public class ErrorLogDatabaseModel
  {
    [PrimaryKey]
    [Column("Id")]
    public Guid Id { get; set; }
    [Column("LogLevel")]
    public int LogLevel { get; set; }
    [Column("Time")]
    public DateTime Time { get; set; }
    [Column("PriradexId")]
    public string PriradexId { get; set; }
    [Column("AppVersion")]
    public string AppVersion { get; set; }
    [Column("ExceptionType")]
    public string ExceptionType { get; set; }
    [Column("ExceptionMessage")]
    public string ExceptionMessage { get; set; }
    [Column("ExceptionObject")]
    public string ExceptionObject { get; set; }
  }
}
