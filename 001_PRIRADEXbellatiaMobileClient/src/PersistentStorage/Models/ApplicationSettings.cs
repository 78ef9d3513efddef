/*
 * Holds the app-wide settings and writes them back to the database as soon as any of them changes.
 * Each property setter hands NotifyIf a "has it changed" test together with the assignment. The
 * constructor subscribes the object's own PropertyChanged event to SaveToDatabase(false), so every
 * later change through a setter rewrites the whole settings row. CreateWithDefaultValuesAsync
 * builds a first-start instance without touching storage. SaveToDatabase(true) is the call that
 * passes the "new row" flag to SaveAsync.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class ApplicationSettings : NotifyProperty
    {
        #region Instance Variables
        /// <summary>
        /// Row key, copied into the model as Id on every save. It is readonly and has no property,
        /// so it keeps the value it was given at construction.
        /// </summary>
        private readonly int _id;
        private string _applicationLanguage;
        private Version _persistentStorageVersion;
        private ThemeType _theme;
        private ApplicationSettingsFlags _flags;
        private bool _sendErrorLogs;
        private string _remarkDisplayLanguage;
        private string _customUpdateSource;
        #endregion

        #region Properties
        /// <summary>
        /// String, Version and enum inequality all compare by value here, so assigning an equal
        /// value reaches NotifyIf with a false condition.
        /// </summary>
        public string ApplicationLanguage
        {
            get => _applicationLanguage;
            set => NotifyIf(_applicationLanguage != value, () => _applicationLanguage = value);
        }

        public Version PersistentStorageVersion
        {
            get => _persistentStorageVersion;
            set => NotifyIf(_persistentStorageVersion != value, () => _persistentStorageVersion = value);
        }

        public ThemeType Theme
        {
            get => _theme;
            set => NotifyIf(_theme != value, () => _theme = value);
        }

        public ApplicationSettingsFlags Flags
        {
            get => _flags;
            set => NotifyIf(_flags != value, () => _flags = value);
        }

        public bool SendErrorLogs
        {
            get => _sendErrorLogs;
            set => NotifyIf(_sendErrorLogs != value, () => _sendErrorLogs = value);
        }

        public string RemarkDisplayLanguage
        {
            get => _remarkDisplayLanguage;
            set => NotifyIf(_remarkDisplayLanguage != value, () => _remarkDisplayLanguage = value);
        }

        public string CustomUpdateSource
        {
            get => _customUpdateSource;
            set => NotifyIf(_customUpdateSource != value, () => _customUpdateSource = value);
        }
        #endregion

        #region Constructors & Destructor
        public ApplicationSettings(int id, string applicationLanguage, Version persistentStorageVersion, ApplicationSettingsFlags flags, ThemeType theme, bool sendErrorLogs, string remarkDisplayLanguage, string customUpdateSource)
        {
            _id = id;
            _applicationLanguage = applicationLanguage;
            _persistentStorageVersion = persistentStorageVersion;
            _flags = flags;
            _theme = theme;
            _sendErrorLogs = sendErrorLogs;
            _remarkDisplayLanguage = remarkDisplayLanguage;
            _customUpdateSource = customUpdateSource;
            // The fields are assigned directly before this handler is attached, so constructing an
            // instance saves nothing. The handler is an async lambda, which means the code raising
            // PropertyChanged does not wait for the write to finish.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }
        #endregion

        #region Create Default Values
        public static ApplicationSettings CreateWithDefaultValuesAsync()
        {
            // The defaults are: id 0, an empty language, the latest version from VersionHistory,
            // the IsFirstStart flag, the default theme, error logs on, remark language "default"
            // and no custom update source. Nothing is written to the database here.
            return new ApplicationSettings(0, string.Empty, VersionHistory.Instance.GetLatestVersion(), ApplicationSettingsFlags.IsFirstStart, ThemeType.Default, true, "default", string.Empty);
        }
        #endregion

        #region Database Functions
        /// <summary>
        /// Builds a fresh model from the current property values on each call, storing the version
        /// as text (a Version of 1.2.0 becomes "1.2.0") and Flags and Theme as ints. A null
        /// PersistentStorageVersion throws NullReferenceException at the ToString call.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(new ApplicationSettingsDatabaseModel
            {
                Id = _id,
                PersistentStorageVersion = PersistentStorageVersion.ToString(),
                ApplicationLanguage = ApplicationLanguage,
                Flags = (int)Flags,
                Theme = (int)Theme,
                SendErrorLogs = SendErrorLogs,
                RemarkDisplayLanguage = RemarkDisplayLanguage,
                CustomUpdateSource = CustomUpdateSource
            }, isNew);
        }
        #endregion
    }
}
