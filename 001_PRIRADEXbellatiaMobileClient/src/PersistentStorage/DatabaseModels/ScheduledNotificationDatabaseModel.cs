/*
 * Maps notifications scheduled for a remark status at a due date, with title, message and the
 * status type as an int.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("ScheduledNotifications")]
  public class ScheduledNotificationDatabaseModel
  {
    /// <summary>
    /// The int key has no AutoIncrement, so callers must assign Id themselves; two notifications
    /// saved with the same Id collide on one row.
    /// </summary>
    [PrimaryKey]
    [Column("Id")]
    public int Id { get; set; }

    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("RemarkId")]
    public Guid RemarkId { get; set; }

    [Column("StatusId")]
    [MaxLength(36)]
    public string StatusId { get; set; }

    [Column("DueDate")]
    public DateTime DueDate { get; set; }

    [Column("Message")]
    public string Message { get; set; }

    [Column("Title")]
    public string Title { get; set; }

    [Column("RemarkStatusType")]
    public int RemarkStatusType { get; set; }
  }
}
