using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
  /// <summary>
  /// Domain object containing information about the web service communication.
  /// </summary>
  public class WebServiceSetting : NotifyProperty, IDatabaseObject
  {
    private Guid _registrationId;
    private DateTime _lastServiceSynchronizationTimestamp;
    private string _readingConfirmationUrl;
    private Version _storedAppVersion;

    /// <summary>
    /// Registration identifier, which is used by BELLATIA to process request.
    /// </summary>
    public Guid RegistrationId
    {
      get
      {
        return _registrationId;
      }

      private set
      {
        // Setting the same value raises no change event and so triggers no save.
        NotifyIf(_registrationId != value, () => { _registrationId = value; }, nameof(RegistrationId));
      }
    }

    /// <summary>
    /// Timestamp when the last service synchronization was performed.
    /// </summary>
    public DateTime LastServiceSynchronizationTimestamp
    {
      get
      {
        return _lastServiceSynchronizationTimestamp;
      }

      set
      {
        NotifyIf(_lastServiceSynchronizationTimestamp != value, () => { _lastServiceSynchronizationTimestamp = value; }, nameof(LastServiceSynchronizationTimestamp));
      }
    }

    /// <summary>
    /// Default reading confirmation url for all remarks.
    /// </summary>
    public string ReadingConfirmationUrl
    {
      get
      {
        return _readingConfirmationUrl;
      }

      set
      {
        NotifyIf(_readingConfirmationUrl != value, () => { _readingConfirmationUrl = value; }, nameof(ReadingConfirmationUrl));
      }
    }

    /// <summary>
    /// Version of the app that called web service for the last time.
    /// </summary>
    public Version StoredAppVersion
    {
      get
      {
        return _storedAppVersion;
      }

      set
      {
        // Version compares by value with !=, so assigning an equal Version instance does not save
        // again.
        NotifyIf(_storedAppVersion != value, () => { _storedAppVersion = value; }, nameof(StoredAppVersion));
      }
    }

    /// <summary>
    /// Constructor for web service settings.
    /// </summary>
    /// <param name="registrationId">Registration ID, which is used by BELLATIA to process request.</param>
    /// <param name="lastServiceSynchronizationTimestamp">Timestamp of the last synchronization of this app with service.</param>
    /// <param name="readingConfirmationUrl">Default reading confirmation url for all remarks.</param>
    /// <param name="storedAppVersion">Version of the app that called web service for the last time.</param>
    public WebServiceSetting(Guid registrationId, DateTime lastServiceSynchronizationTimestamp, string readingConfirmationUrl, Version storedAppVersion)
    {
      _registrationId = registrationId;
      _lastServiceSynchronizationTimestamp = lastServiceSynchronizationTimestamp;
      _readingConfirmationUrl = readingConfirmationUrl;
      _storedAppVersion = storedAppVersion;

      // Every property change saves the setting as an existing row (isNew false), so setters never
      // insert. The handler is async void, so a failed save is not observed by the caller.
      PropertyChanged += async (s, args) => await SaveToDatabase(false);
    }

    /// <summary>
    /// Save current web service settings to database
    /// </summary>
    public async Task SaveToDatabase(bool isNew)
    {
      // isNew is passed through to the database layer, which distinguishes an insert from an
      // update of the same registration row.
      await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateWebServiceSettingDatabaseModel(), isNew);
    }

    /// <summary>
    /// Remove current web service settings from database
    /// </summary>
    public async Task RemoveFromDatabase()
    {
      // The row is identified by the model built from the current fields, so RegistrationId must
      // not change before removal.
      await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateWebServiceSettingDatabaseModel());
    }

    private WebServiceSettingDatabaseModel GenerateWebServiceSettingDatabaseModel()
    {
      return new WebServiceSettingDatabaseModel
      {
        RegistrationId = _registrationId,
        LastServiceSynchronizationTimestamp = _lastServiceSynchronizationTimestamp,
        ReadingConfirmationUrl = _readingConfirmationUrl,
        StoredAppVersion = _storedAppVersion.ToString()
      };
    }
  }
}
