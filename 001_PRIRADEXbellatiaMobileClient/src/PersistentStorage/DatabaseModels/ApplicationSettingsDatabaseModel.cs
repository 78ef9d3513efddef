using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  /// <summary>
  /// ApplicationSettings data model to store information in Sqlite database.
  /// </summary>
  [Table("ApplicationSettings")]
  public class ApplicationSettingsDatabaseModel
  {
    /// <summary>
    /// Id of the application settings.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    [Column("Id")]
    public int Id { get; set; }

    /// <summary>
    /// Culture used as application language.
    /// </summary>
    [Column("Culture")]
    public string ApplicationLanguage { get; set; }

    /// <summary>
    /// Database version used to perform data migration.
    /// </summary>
    [Column("PersistentStorageVersion")]
    public string PersistentStorageVersion { get; set; }

    /// <summary>
    /// Theme to be show on application.
    /// </summary>
    [Column("Theme")]
    public int Theme { get; set; }

    /// <summary>
    /// Array of flags to define settings for current application instance.
    /// </summary>
    [Column("Flags")]
    public int Flags { get; set; }

    /// <summary>
    /// Is error logging enabled.
    /// </summary>
    [Column("SendErrorLogs")]
    public bool SendErrorLogs { get; set; }

    /// <summary>
    /// Preferred culture used for remark management.
    /// </summary>
    [Column("RemarkDisplayLanguage")]
    public string RemarkDisplayLanguage { get; set; }

    /// <summary>
    /// Custom url which will be used to retrieve app update instead of defaults.
    /// </summary>
    [Column("CustomUpdateSource")]
    public string CustomUpdateSource { get; set; }
  }
}
