/*
 * Maps notification preferences: vibration, sound, light and its colour, the tag registration
 * service stored as an int, and two native push registration ids kept in separate columns.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("NotificationSettings")]
  public class NotificationSettingsDatabaseModel
  {
    /// <summary>
    /// The key is AutoIncrement, so sqlite-net assigns it on insert and writes the generated value
    /// back into this property.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    [Column("Id")]
    public int Id { get; set; }
    [Column("UseVibration")]
    public bool UseVibration { get; set; }
    [Column("UseSound")]
    public bool UseSound { get; set; }
    [Column("UseLight")]
    public bool UseLight { get; set; }
    [Column("LightColor")]
    public string LightColor { get; set; }
    [Column("PushNotificationTagRegistrationService")]
    public int PushNotificationTagRegistrationService { get; set; }
    [Column("NativePushNotificationServiceRegistrationId ")]
    public string NativePushNotificationServiceRegistrationId { get; set; }
    [Column("RegisteredNativePushNotificationServiceRegistrationId")]
    public string RegisteredNativePushNotificationServiceRegistrationId { get; set; }
  }
}
