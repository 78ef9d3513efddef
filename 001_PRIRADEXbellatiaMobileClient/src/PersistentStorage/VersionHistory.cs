/*
 * Migrates the app's persistent storage from older layouts to the newest one, one version step at
 * a time. IsOutdated compares the stored storage version with the highest key of the migration
 * table. The stored version comes from a preference while that preference exists, and otherwise
 * from the database application settings. Update runs, in table order, the table entries newer
 * than the stored version, then records the latest version in the application settings. The 1.x
 * steps rewrite JSON held in preferences, the 2.0.0 step copies preference data into database
 * collections and clears the preferences, and the 2.1.0 step repairs data already in the database;
 * the private helpers parse the old remark, notification and timestamp formats for these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.ErrorLogging.Models;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using PRIRADEX.bellatia.MobileClient.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage
{
    //
    // Dieser Code wird nur im Zusammenhang mit Versionsänderungen des Persistent Storage benötigt.
    // Grundsätzlich sollte hier deswegen nicht auf konstruktivere Sprache geachtet werden und alte Notationen können verwendet,
    // sofern und solange diese für die Versionshistorie notwendig ist. Die Hilfsklasse muss auch nicht weiter gewartet werden
    // und wird immer irgendwann wieder gelöscht.

    public class VersionHistory
    {
        #region Singleton

        /// <summary>
        /// Holds the instance created by Instance; the static IsOutdated goes through it to reach
        /// the instance-level migration table.
        /// </summary>
        private static VersionHistory _instance;

        /// <summary>
        /// Builds the instance on the first read and hands back that same object on every later
        /// read.
        /// </summary>
        public static VersionHistory Instance
        {
            get
            {
                if (_instance == null) _instance = new VersionHistory();
                return _instance;
            }
        }

        #endregion

        #region IsOutdated function

        /// <summary>
        /// True when the stored storage version sorts below the last key of the migration table,
        /// for example stored 1.2.0 against latest 2.1.0. Version compares component by component
        /// numerically, so 2.0.0 counts as newer than 1.10.0.
        /// </summary>
        public static bool IsOutdated()
        {
            return GetCurrentPersistentStorageVersion() < Instance.GetLatestVersion();
        }

        /// <summary>
        /// The preference wins while it exists, which holds for storage laid out before the 2.0.0
        /// step. That step ends by clearing the preferences, after which the version comes from the
        /// database application settings. Version.Parse throws when the stored text is not a
        /// version.
        /// </summary>
        private static Version GetCurrentPersistentStorageVersion()
        {
            // The key was just found, so the stored text is what gets parsed; for example a stored
            // "1.1.0" yields Version 1.1.0, which makes Update start with the 1.2.0 step.
            if (EssentialsFactory.CurrentEssentials().PreferencesContainsKey("persistentStorageVersion"))
                return Version.Parse(EssentialsFactory.CurrentEssentials().GetPreference("persistentStorageVersion", "1.0.0"));
            else
                return DatabaseFactory.CurrentDatabase().ApplicationSettings.PersistentStorageVersion;
        }

        #endregion

        #region Version history Implementation
        /// <summary>
        /// Maps each target storage version to the step that upgrades data from the previous
        /// version to it. Update and GetLatestVersion both read the entries in enumeration order,
        /// so the entries are written in ascending version order and a new step goes at the end
        /// with a key above all others. Each step reads the layout left by the step before it.
        /// </summary>
        private readonly Dictionary<Version, Func<Task>> _versionHistory =
            new Dictionary<Version, Func<Task>>
            {
                {
                    new Version(1, 1, 0), async () =>
                    {
                        // Without a remarks file path the step only blanks LicenseRegisteredName
                        // and returns, leaving both remark lists as they are.
                        if (string.IsNullOrWhiteSpace(EssentialsFactory.CurrentEssentials().GetPreference("pathToRemarksFile", string.Empty)))
                        {
                            EssentialsFactory.CurrentEssentials().SetPreference("LicenseRegisteredName", string.Empty);
                            return;
                        }

                        // Both remark lists are raw JSON text. ReplaceRemarkLineBreaks turns the
                        // line-break marker inside their localized texts into JSON-escaped
                        // newlines, and the result is written back under the same key. An empty
                        // list stays empty because no pattern matches it.
                        var remarksJsonString = EssentialsFactory.CurrentEssentials().GetPreference("remarksList", string.Empty);
                        var replacedRemarksListJsonString = ReplaceRemarkLineBreaks(remarksJsonString);

                        EssentialsFactory.CurrentEssentials().SetPreference("remarksList", replacedRemarksListJsonString);

                        var historyJsonString = EssentialsFactory.CurrentEssentials().GetPreference("remarksHistoryList", string.Empty);
                        var replacedRemarksHistoryListJsonString = ReplaceRemarkLineBreaks(historyJsonString);

                        EssentialsFactory.CurrentEssentials().SetPreference("remarksHistoryList", replacedRemarksHistoryListJsonString);
                        // Nothing in this step is asynchronous; awaiting an already completed task
                        // only gives the async lambda the Func<Task> shape the table requires.
                        await Task.CompletedTask;
                    }
                },
                {
                    new Version(1, 2, 0), async () =>
                    {
                        // Before this step SelectedCategories holds a JSON array of category id
                        // strings; missing or blank text is treated as an empty list.
                        var selectedCategoriesJsonString = EssentialsFactory.CurrentEssentials().GetPreference("SelectedCategories", string.Empty);
                        var selectedCategoryIds =
                            !string.IsNullOrWhiteSpace(selectedCategoriesJsonString) ?
                                JsonConvert.DeserializeObject<IList<string>>(selectedCategoriesJsonString)
                                : new List<string>();

                        // Each id becomes a SubscribedCategory built with false as its second
                        // argument. ToDictionary throws ArgumentException on a repeated id, so the
                        // stored list may not contain duplicates. Example: ["a","b"] becomes two
                        // SubscribedCategory objects, one per id.
                        var categoryDictionary = selectedCategoryIds
                            .Select(selectedCategoryId => new SubscribedCategory(selectedCategoryId, false))
                            .ToDictionary(subscribedCategory => subscribedCategory.Id, subscribedCategory => subscribedCategory);

                        // The list is stored back under the same key as serialized objects; the
                        // 2.0.0 step later reads Id and IsForced from each element.
                        EssentialsFactory.CurrentEssentials().SetPreference("SelectedCategories", JsonConvert.SerializeObject(categoryDictionary.Values.ToList()));
                        await Task.CompletedTask;
                    }
                },
                {
                    new Version(2, 0, 0), async () =>
                    {
                        //
                        // Einstellungen
                        //

                        var settingsFlags = ApplicationSettingsFlags.Nothing;

                        // Each preference sets one flag bit. Example: IsFirstAppStart missing
                        // (default true), OpenUnreadMessages true and
                        // allowChangingSendCrashReports false give IsFirstStart |
                        // OpenUnreadMessages | PreventChangingSendErrorLogs.
                        if (EssentialsFactory.CurrentEssentials().GetPreference("IsFirstAppStart", true))
                            settingsFlags |= ApplicationSettingsFlags.IsFirstStart;
                        if (EssentialsFactory.CurrentEssentials().GetPreference("OpenUnreadMessages", false))
                            settingsFlags |= ApplicationSettingsFlags.OpenUnreadMessages;
                        // This flag is stored inverted: it is raised when changing crash-report
                        // sending was not allowed, and a missing preference counts as allowed.
                        if (!EssentialsFactory.CurrentEssentials().GetPreference("allowChangingSendCrashReports", true))
                            settingsFlags |= ApplicationSettingsFlags.PreventChangingSendErrorLogs;

                        var applicationLanguage = EssentialsFactory.CurrentEssentials().GetPreference("culture", string.Empty);
                        // When the preference is missing, the version becomes "2.0.0", this step's
                        // own key; a malformed stored text still makes Version.Parse throw below.
                        var persistentStorageVersion = EssentialsFactory.CurrentEssentials().GetPreference("persistentStorageVersion", new Version(2, 0, 0).ToString());
                        // The theme preference is an integer with 4 as the fallback; it is cast to
                        // ThemeType without a range check in the update branch and kept as an
                        // integer in the new database model.
                        var theme = EssentialsFactory.CurrentEssentials().GetPreference("ThemeName", 4);
                        var sendErrorLogs = EssentialsFactory.CurrentEssentials().GetPreference("SendCrashReports", true);
                        var remarkDisplayLanguage = EssentialsFactory.CurrentEssentials().GetPreference("remarkDisplayLanguage", "default");

                        // Existing settings are updated in place with typed values. Otherwise a
                        // database model is filled with the raw string and integer forms, saved,
                        // and then loaded back through LoadApplicationSettingsAsync. Update later
                        // assigns PersistentStorageVersion on ApplicationSettings once all steps
                        // have run.
                        if (DatabaseFactory.CurrentDatabase().ApplicationSettings != null)
                        {
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage = applicationLanguage;
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags = settingsFlags;
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.PersistentStorageVersion = Version.Parse(persistentStorageVersion);
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = (ThemeType)theme;
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs = sendErrorLogs;
                            DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage = remarkDisplayLanguage;
                        }
                        else
                        {
                            var applicationSettingsDatabaseModel = new ApplicationSettingsDatabaseModel
                            {
                                ApplicationLanguage = applicationLanguage,
                                PersistentStorageVersion = persistentStorageVersion,
                                Theme = theme,
                                Flags = (int)settingsFlags,
                                SendErrorLogs = sendErrorLogs,
                                RemarkDisplayLanguage = remarkDisplayLanguage
                            };

                            await DatabaseFactory.CurrentDatabase().SaveAsync(applicationSettingsDatabaseModel, true);
                            await DatabaseFactory.CurrentDatabase().LoadApplicationSettingsAsync(true);
                        }

                        //
                        // Fernbedienungsgruppe
                        //

                        var deviceInstanceIdentifier = EssentialsFactory.CurrentEssentials().GetPreference("internalDeviceId", string.Empty);
                        // registrationId ties together the records this step creates. It reuses
                        // the stored device id when present and otherwise draws a new Guid; a
                        // non-blank value that is not a Guid makes Guid.Parse throw, which aborts
                        // the step.
                        var registrationId = string.IsNullOrWhiteSpace(deviceInstanceIdentifier) ? Guid.NewGuid() : Guid.Parse(deviceInstanceIdentifier);
                        // A parsable RemarkGroupId gates the group, web service, categorization,
                        // remarks file and remark settings records below. When the id is missing
                        // or unparsable, none of those records is written, while registration,
                        // categories, remarks, logs and notifications still migrate.
                        var hasRemarkGroupId = Guid.TryParse(EssentialsFactory.CurrentEssentials().GetPreference("RemarkGroupId", string.Empty), out var parsedRemarkGroupId);

                        if (hasRemarkGroupId)
                        {
                            // The RemarkGroup pairs the registration with the parsed group id, the
                            // customer id and the registered license name; that name may already
                            // have been blanked by the 1.1.0 step when no remarks file path
                            // existed.
                            await DatabaseFactory
                                  .CurrentDatabase()
                                  .RemarkGroups
                                  .Items
                                  .AddOrUpdateAsync(
                                      registrationId,
                                      new RemarkGroup(
                                          registrationId,
                                          parsedRemarkGroupId,
                                          EssentialsFactory.CurrentEssentials().GetPreference("CustomerId", string.Empty),
                                          EssentialsFactory.CurrentEssentials().GetPreference("LicenseRegisteredName", string.Empty)),
                                      false);

                            //
                            // Web service
                            //

                            var mobileClientVersionString = EssentialsFactory.CurrentEssentials().GetPreference("StoredMobileClientVersion", "0.0.0");

                            // The stored client version is read as text; both a missing key and a
                            // blank value end up as "0.0.0", while any other unparsable text makes
                            // Version.Parse throw. The last synchronization time is read through
                            // GetDateTime.
                            await DatabaseFactory
                                  .CurrentDatabase()
                                  .WebServiceSettings
                                  .Items
                                  .AddOrUpdateAsync(
                                      registrationId,
                                      new WebServiceSetting(
                                          registrationId,
                                          GetDateTime("LastServiceSynchronization"),
                                          EssentialsFactory.CurrentEssentials().GetPreference("ReadingConfirmationUrl", string.Empty),
                                          Version.Parse(string.IsNullOrWhiteSpace(mobileClientVersionString) ? "0.0.0" : mobileClientVersionString)),
                                      false);

                            //
                            // Kategorisierung
                            //

                            var lastCategorySynchronizationTimepoint = GetDateTime("LastCategorySynchronizationTimepoint");

                            // The same category synchronization timestamp is passed for both time
                            // arguments of the CategorizationSetting.
                            await DatabaseFactory
                                  .CurrentDatabase()
                                  .Categorizations
                                  .Settings
                                  .AddOrUpdateAsync(
                                      registrationId,
                                      new CategorizationSetting(
                                          registrationId,
                                          lastCategorySynchronizationTimepoint,
                                          lastCategorySynchronizationTimepoint),
                                      false);

                            //
                            // Remark file
                            //

                            var remarksFileLastUpdateString =
                                EssentialsFactory.CurrentEssentials().GetPreference("remarksFileLastUpdate", string.Empty);
                            // A blank last-update text maps to DateTime.MinValue. Otherwise the
                            // text must match Constants.RemarksFileLastUpdateFormat exactly or
                            // ParseExact throws; the null provider means the current culture is
                            // used.
                            var remarksFileLastUpdate = string.IsNullOrWhiteSpace(remarksFileLastUpdateString)
                                ? DateTime.MinValue
                                : DateTime.ParseExact(remarksFileLastUpdateString, Constants.RemarksFileLastUpdateFormat, null);
                            // A missing or unparsable file version falls back to 1.0.0.0.
                            if (!Version.TryParse(EssentialsFactory.CurrentEssentials().GetPreference("remarksFileVersion", string.Empty),
                                out var remarksFileVersion))
                                remarksFileVersion = new Version(1, 0, 0, 0);

                             var remarksFileFlags = RemarksFileFlags.Nothing;

                            // A single file flag is migrated here; it is raised when the remarks
                            // file had loaded successfully at least once.
                            if (EssentialsFactory
                                .CurrentEssentials()
                                .GetPreference(
                                    "IsRemarksFileLoadedSuccessfullyAtLeastOnce",
                                    false))
                            {
                                remarksFileFlags |= RemarksFileFlags.IsLoadedSuccessfullyAtLeastOnce;
                            }

                            // The last-modified preference holds raw ticks and is wrapped as a UTC
                            // DateTime; a missing value gives zero ticks, the same tick count as
                            // DateTime.MinValue. The expiry timepoint goes through GetDateTime,
                            // whose result kind depends on the sign of the stored value.
                            await DatabaseFactory
                                  .CurrentDatabase()
                                  .RemarksFiles
                                  .Items
                                  .AddOrUpdateAsync(
                                      registrationId,
                                      new RemarksFile(
                                          registrationId,
                                          EssentialsFactory.CurrentEssentials().GetPreference("pathToRemarksFile", string.Empty),
                                          GetDateTime("RemarksFileExpiredValidityTimepointPeriod"),
                                          new DateTime(EssentialsFactory.CurrentEssentials().GetPreference("remarksFileLastModified", 0L), DateTimeKind.Utc),
                                          remarksFileLastUpdate,
                                          remarksFileVersion,
                                          remarksFileFlags),
                                      false);

                            //
                            // Remarks
                            //

                            await DatabaseFactory.CurrentDatabase().Remarks.Settings.AddOrUpdateAsync(registrationId,
                                new RemarksSettings(registrationId, EssentialsFactory.CurrentEssentials().GetPreference("expiredRemarksHistoryOffset", 14)), false);
                        }

                        //
                        // Registrierung
                        //

                        // Fernbedienungsgruppenregistrierung

                        var emailAddress = EssentialsFactory.CurrentEssentials().GetPreference("emailAddress", string.Empty);
                        var code = EssentialsFactory.CurrentEssentials().GetPreference("codeRegistration", string.Empty);
                        var intuneApplicationId = EssentialsFactory.CurrentEssentials().GetPreference("mamApplicationId", string.Empty);
                        var intuneRedirectUri = EssentialsFactory.CurrentEssentials().GetPreference("mamRedirectUri", string.Empty);

                        // && binds tighter than ||, so a registration is migrated when an e-mail
                        // address exists, when a code exists, or when the application id and the
                        // redirect URI both exist. Example: with only mamApplicationId set, no
                        // registration records are written.
                        if (!string.IsNullOrWhiteSpace(emailAddress)
                            || !string.IsNullOrWhiteSpace(code)
                            || !string.IsNullOrWhiteSpace(intuneApplicationId) && !string.IsNullOrWhiteSpace(intuneRedirectUri))
                        {
                            // Waiting for a verification token wins over everything else. Failing
                            // that, a stored remarks file path marks the registration as
                            // Completed, and otherwise it stays Pending.
                            var registrationStatus = RegistrationStatus.Pending;

                            if (EssentialsFactory.CurrentEssentials().GetPreference("WaitingForVerificationToken", false))
                                registrationStatus = RegistrationStatus.WaitingForVerification;
                            else if (!string.IsNullOrWhiteSpace(EssentialsFactory.CurrentEssentials().GetPreference("pathToRemarksFile", string.Empty)))
                                registrationStatus = RegistrationStatus.Completed;

                            // A first-start flag makes the source Unknown and anything else
                            // Manual; the AzureAd case and the token check below can still
                            // override it.
                            var registrationSource = settingsFlags.HasFlag(ApplicationSettingsFlags.IsFirstStart) ? RegistrationSource.Unknown : RegistrationSource.Manual;
                            var registrationMethod = RegistrationMethod.None;

                            // The stored integer selects the method: Default and
                            // ManagedConfiguration both become Mail, AzureAd becomes Intune with a
                            // managed-configuration source, and Code stays Code. A value outside
                            // RegistrationTypes throws ArgumentOutOfRangeException, which aborts
                            // the whole step before the preferences are cleared.
                            switch ((RegistrationTypes)EssentialsFactory.CurrentEssentials().GetPreference("usedRegistrationMethodSetting", (int)RegistrationTypes.None))
                            {
                                case RegistrationTypes.None:
                                    registrationMethod = RegistrationMethod.None;
                                    break;
                                case RegistrationTypes.Default:
                                case RegistrationTypes.ManagedConfiguration:
                                    registrationMethod = RegistrationMethod.Mail;
                                    break;
                                case RegistrationTypes.AzureAd:
                                    registrationMethod = RegistrationMethod.Intune;
                                    registrationSource = RegistrationSource.ManagedConfiguration;
                                    break;
                                case RegistrationTypes.Code:
                                    registrationMethod = RegistrationMethod.Code;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                            var intuneAccessToken = EssentialsFactory.CurrentEssentials().GetPreference("mamAccessToken", string.Empty);
                            var intuneAccessTokenType = EssentialsFactory.CurrentEssentials().GetPreference("mamAccessTokenType", string.Empty);
                            var intuneTenantId = EssentialsFactory.CurrentEssentials().GetPreference("mamTenantId", string.Empty);

                            // Any stored access token, token type or tenant id forces the Intune
                            // method and the managed-configuration source, whatever the stored
                            // registration type was.
                            if (!string.IsNullOrWhiteSpace(intuneAccessToken)
                                || !string.IsNullOrWhiteSpace(intuneAccessTokenType)
                                || !string.IsNullOrWhiteSpace(intuneTenantId))
                            {
                                registrationMethod = RegistrationMethod.Intune;
                                registrationSource = RegistrationSource.ManagedConfiguration;
                            }

                            // The non-short-circuit & works as a plain boolean AND here: the group
                            // id is kept only for registrations that are not Completed and whose
                            // group id parsed. Example: a Pending registration with a valid
                            // RemarkGroupId keeps it, while a Completed one stores null.
                            var registrationRemarkGroupId = registrationStatus != RegistrationStatus.Completed & hasRemarkGroupId ? parsedRemarkGroupId : (Guid?)null;

                            // Completed registrations get the moment of migration as their
                            // completion time and all others get DateTime.MinValue; allowLogout
                            // defaults to true when absent.
                            var remarkGroupRegistration = new RemarkGroupRegistration(
                                registrationId,
                                registrationMethod,
                                registrationSource,
                                registrationStatus,
                                registrationStatus == RegistrationStatus.Completed ? DateTime.UtcNow : DateTime.MinValue,
                                EssentialsFactory.CurrentEssentials().GetPreference("DeviceDescription", string.Empty),
                                EssentialsFactory.CurrentEssentials().GetPreference("allowLogout", true),
                                EssentialsFactory.CurrentEssentials().GetPreference("supportEmailAddress", string.Empty),
                                registrationRemarkGroupId);

                            // The base registration is stored before its method-specific record,
                            // and both use registrationId as their key.
                            await DatabaseFactory
                                .CurrentDatabase()
                                .RemarkGroupRegistrations
                                .Items
                                .AddOrUpdateAsync(registrationId, remarkGroupRegistration);

                            // spezialisierte Registrierung

                            if (registrationMethod == RegistrationMethod.Code)
                            {
                                // Code registrations keep the stored code and its label.
                                var codeRegistration = new CodeRegistration(
                                    remarkGroupRegistration.RegistrationId,
                                    code,
                                    EssentialsFactory.CurrentEssentials().GetPreference("codeRegistrationLabel", string.Empty));
                                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.AddOrUpdateAsync(registrationId, codeRegistration);
                            }
                            else if (registrationMethod == RegistrationMethod.Intune)
                            {
                                // Intune registrations carry the stored application id, redirect
                                // URI, attribute keys, token data and e-mail address.
                                var intuneRegistration = new IntuneRegistration(
                                    remarkGroupRegistration.RegistrationId,
                                    intuneApplicationId,
                                    intuneRedirectUri,
                                    EssentialsFactory.CurrentEssentials().GetPreference("mamEmailUserAttributeKey", string.Empty),
                                    EssentialsFactory.CurrentEssentials().GetPreference("mamRemarkgroupUserAttributeKey", string.Empty),
                                    intuneAccessToken,
                                    intuneAccessTokenType,
                                    intuneTenantId,
                                    emailAddress);

                                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations.AddOrUpdateAsync(registrationId, intuneRegistration);
                            }
                            else
                            {
                                // Every method other than Code and Intune lands here, None
                                // included, and gets an e-mail record with the region and the
                                // verification token.
                                var emailRegistration = new EmailRegistration(
                                    remarkGroupRegistration.RegistrationId,
                                    emailAddress,
                                    EssentialsFactory.CurrentEssentials().GetPreference("RemarkGroupRegion", string.Empty),
                                    EssentialsFactory.CurrentEssentials().GetPreference("verificationToken", string.Empty));

                                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.AddOrUpdateAsync(registrationId, emailRegistration);
                            }
                        }

                        //
                        // Kategorisierung
                        //

                        var subscribedCategoriesString = EssentialsFactory.CurrentEssentials().GetPreference("SelectedCategories", string.Empty);

                        if (!string.IsNullOrWhiteSpace(subscribedCategoriesString))
                        {
                            // After the 1.2.0 step this text is an array of objects with Id and
                            // IsForced. Each element is cast to JObject, so a plain string element
                            // fails the cast with InvalidCastException.
                            var subscribedCategoriesJArray = JArray.Parse(subscribedCategoriesString);

                            foreach (JObject subscribedCategoryJObject in subscribedCategoriesJArray)
                            {
                                var categoryId = subscribedCategoryJObject.GetValue<string>("Id");
                                var isForced = subscribedCategoryJObject.GetValue<bool>("IsForced");

                                // Forced subscriptions are attributed to the mobile service and
                                // the rest to manual choice. Records are keyed by category id, so
                                // a repeated id overwrites the earlier one.
                                var categorySubscription = new CategorySubscription(categoryId, registrationId, isForced, isForced ? CategorySubscriptionSource.MobileService : CategorySubscriptionSource.Manual);
                                await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(categorySubscription.CategoryId, categorySubscription);
                            }
                        }

                        var categoryHierarchyString = EssentialsFactory.CurrentEssentials().GetPreference("CategoryHierarchy", string.Empty);

                        if (!string.IsNullOrWhiteSpace(categoryHierarchyString))
                        {
                            // The hierarchy text is handed to
                            // CategorizationHierarchyManager.Parse, and each resulting category is
                            // stored under its own Id.
                            var parsedCategories = await CategorizationHierarchyManager.Parse(registrationId, categoryHierarchyString);

                            foreach (var parsedCategory in parsedCategories)
                                await DatabaseFactory.CurrentDatabase().Categorizations.Hierarchy.AddOrUpdateAsync(parsedCategory.Id, parsedCategory);
                        }

                        //
                        // Bemerkungen
                        //

                        var remarksJsonString = EssentialsFactory.CurrentEssentials().GetPreference("remarksList", string.Empty);

                        if (!string.IsNullOrWhiteSpace(remarksJsonString))
                        {
                            // ParseRemarks returns each remark together with the confirmation
                            // state read from its JSON; the type test picks out the Remark
                            // instances.
                            var resultSet = ParseRemarks(remarksJsonString, registrationId);

                            foreach (var parsingResult in resultSet)
                            {
                                var remarkBase = parsingResult.Remark;

                                if (remarkBase is Remark remark)
                                {
                                    await DatabaseFactory.CurrentDatabase().Remarks.Items.AddOrUpdateAsync(remark.RemarkId, remark);

                                    // A new confirmation of fragment type Remark is created for
                                    // each current remark. Its state comes from the JSON, its type
                                    // is Read when the remark was viewed and None otherwise, and
                                    // the viewed time fills all three timestamps.
                                    var confirmationId = Guid.NewGuid();
                                    var remarkConfirmation = new RemarkConfirmation(
                                        confirmationId,
                                        remark.RegistrationId,
                                        remark.RemarkId,
                                        RemarkFragmentType.Remark,
                                        null,
                                        parsingResult.ConfirmationState,
                                        remark.ViewedAt.HasValue ? ConfirmationType.Read : ConfirmationType.None,
                                        remark.ViewedAt,
                                        remark.ViewedAt,
                                        remark.ViewedAt);

                                    await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(remarkConfirmation.Id, remarkConfirmation, false);
                                }
                            }
                        }

                        //
                        // Bemerkungshistorie
                        //

                        var remarksHistoryJsonString = EssentialsFactory.CurrentEssentials().GetPreference("remarksHistoryList", string.Empty);

                        if (!string.IsNullOrWhiteSpace(remarksHistoryJsonString))
                        {
                            // History entries are parsed the same way, but each one gets a new
                            // history id, so the same remark id can appear in several entries.
                            var resultSet = ParseHistoryRemarks(remarksHistoryJsonString, registrationId);

                            foreach (var parsingResult in resultSet)
                            {
                                var remarkBase = parsingResult.Remark;

                                if (remarkBase is HistoryRemark remark)
                                {
                                    await DatabaseFactory.CurrentDatabase().Remarks.History.AddOrUpdateAsync(remark.HistoryId, remark);

                                    // FirstOrDefault on an empty match yields a default pair whose
                                    // Value is null, which is how a missing confirmation is
                                    // detected. A remark also present in the current list already
                                    // received its confirmation above, so the state from the
                                    // current list is kept and the history entry adds none.
                                    var hasConfirmation = DatabaseFactory
                                                          .CurrentDatabase()
                                                          .Remarks
                                                          .Confirmations
                                                          .FirstOrDefault(
                                                              confirmation =>
                                                                  confirmation.Value.RemarkId == remark.RemarkId
                                                                  && confirmation.Value.FragmentType == RemarkFragmentType.Remark)
                                                          .Value
                                        != null;

                                    // A confirmation is created only when the lookup finds none;
                                    // its values are built the same way as for current remarks.
                                    if (!hasConfirmation)
                                    {
                                        var confirmationId = Guid.NewGuid();
                                        var remarkConfirmation = new RemarkConfirmation(
                                            confirmationId,
                                            remark.RegistrationId,
                                            remark.RemarkId,
                                            RemarkFragmentType.Remark,
                                            null,
                                            parsingResult.ConfirmationState,
                                            remark.ViewedAt.HasValue ? ConfirmationType.Read : ConfirmationType.None,
                                            remark.ViewedAt,
                                            remark.ViewedAt,
                                            remark.ViewedAt);

                                        await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(remarkConfirmation.Id, remarkConfirmation, false);
                                    }
                                }
                            }
                        }

                        //
                        // Fehlerprotokollierung
                        //

                        var localLogJsonString = EssentialsFactory.CurrentEssentials().GetPreference("localLog", string.Empty);

                        if (!string.IsNullOrWhiteSpace(localLogJsonString))
                        {
                            // The key is renamed in the raw text before deserializing so the value
                            // lands in LogEntry.ExceptionMessage; the replacement applies anywhere
                            // in the text, including inside message values.
                            localLogJsonString = localLogJsonString.Replace("ExceptionMesasge", "ExceptionMessage");

                            // Entries are inserted newest first, and each one gets a fresh Guid as
                            // its key.
                            var preferencesErrorLogEntries = JsonConvert.DeserializeObject<IList<LogEntry>>(localLogJsonString).OrderByDescending(entry => entry.Time).ToList();

                            foreach (var preferencesErrorLogEntry in preferencesErrorLogEntries)
                            {
                                // A missing or unparsable app version becomes 0.0.0.0.
                                if (!Version.TryParse(preferencesErrorLogEntry.AppVersion, out var version))
                                    version = new Version(0, 0, 0, 0);

                                var logEntry = new ErrorLogEntry(
                                    Guid.NewGuid(),
                                    preferencesErrorLogEntry.Level,
                                    preferencesErrorLogEntry.Time,
                                    preferencesErrorLogEntry.PriradexId,
                                    version,
                                    preferencesErrorLogEntry.ExceptionType,
                                    preferencesErrorLogEntry.ExceptionMessage,
                                    preferencesErrorLogEntry.ExceptionObject);

                                await DatabaseFactory.CurrentDatabase().ErrorLog.Items.AddOrUpdateAsync(logEntry.Id, logEntry);
                            }
                        }

                        //
                        // Benachrichtigungen
                        //
                        var scheduledNotificationsJsonString = EssentialsFactory.CurrentEssentials().GetPreference("scheduledNotifications", string.Empty);

                        if (!string.IsNullOrWhiteSpace(scheduledNotificationsJsonString))
                        {
                            // ParseScheduledNotifications drops notifications that are already
                            // due; the rest are stored under their integer id.
                            var resultSet = ParseScheduledNotifications(scheduledNotificationsJsonString, registrationId);

                            foreach (var scheduledNotification in resultSet)
                                await DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.AddOrUpdateAsync(scheduledNotification.Id, scheduledNotification);
                        }

                        //
                        // Benachrichtigungseinstellungen
                        //
                        var vibration = EssentialsFactory.CurrentEssentials().GetPreference("pnVibration", false);
                        var sound = EssentialsFactory.CurrentEssentials().GetPreference("pnSound", false);
                        var lightEnabled = EssentialsFactory.CurrentEssentials().GetPreference("pnLightEnabled", false);
                        var lightColor = EssentialsFactory.CurrentEssentials().GetPreference("pnLightColor", "#ffffffff");
                        // The tag registration service is stored as an integer; the update branch
                        // casts it to PushNotificationTagRegistrationService without a range
                        // check, and the new model keeps the integer.
                        var pnTagRegistrationService = EssentialsFactory.CurrentEssentials().GetPreference("pnTagRegistrationService", (int)PushNotificationTagRegistrationService.None);
                        var nativePushNotificationServiceRegistrationId = EssentialsFactory.CurrentEssentials().GetPreference("NativePushNotificationServiceRegistrationId", string.Empty);
                        var registeredNativeServiceRegistrationId = EssentialsFactory.CurrentEssentials().GetPreference("RegisteredNativeServiceRegistrationId", string.Empty);

                        // This follows the same pattern as the application settings: update the
                        // loaded settings in place, or save a new database model and then load it
                        // back. The null-conditional sends a database whose Notifications section
                        // is null to the save branch as well.
                        if (DatabaseFactory.CurrentDatabase().Notifications?.Settings != null)
                        {
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration = vibration;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound = sound;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight = lightEnabled;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.LightColor = lightColor;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.PushNotificationTagRegistrationService = (PushNotificationTagRegistrationService)pnTagRegistrationService;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.NativePushNotificationServiceRegistrationId = nativePushNotificationServiceRegistrationId;
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.RegisteredNativePushNotificationServiceRegistrationId = registeredNativeServiceRegistrationId;
                        }
                        else
                        {
                            var notificationSettings = new NotificationSettingsDatabaseModel
                            {
                                UseVibration = vibration,
                                UseSound = sound,
                                UseLight = lightEnabled,
                                LightColor = lightColor,
                                PushNotificationTagRegistrationService = pnTagRegistrationService,
                                NativePushNotificationServiceRegistrationId = nativePushNotificationServiceRegistrationId,
                                RegisteredNativePushNotificationServiceRegistrationId = registeredNativeServiceRegistrationId
                            };

                            await DatabaseFactory.CurrentDatabase().SaveAsync(notificationSettings, true);
                            await DatabaseFactory.CurrentDatabase().LoadNotificationSettingsAsync(true);
                        }

                        // Clearing comes last. Once it runs, GetCurrentPersistentStorageVersion
                        // switches to the database value and the preference keys read above are
                        // gone. If anything before it throws, the preferences survive and the
                        // stored version is unchanged, so the next Update starts this step again
                        // from the same preference data.
                        EssentialsFactory.CurrentEssentials().ClearPreferences();
                    }
                },
                {
                    new Version(2, 1, 0), async () =>
                    {
                        // The keys are copied to an array before the loop. Each
                        // ReadingConfirmationUrl is shortened so that it ends right after
                        // Constants.CountServiceApiSearchTerm, which is matched
                        // case-insensitively.
                        foreach (var webServiceSettingsItem in DatabaseFactory.CurrentDatabase().WebServiceSettings.Items.Keys.ToArray())
                        {
                            var readingConfirmationUrl = DatabaseFactory.CurrentDatabase().WebServiceSettings.Items[webServiceSettingsItem].ReadingConfirmationUrl;

                            if (!string.IsNullOrWhiteSpace(readingConfirmationUrl))
                            {
                                var startIndex = readingConfirmationUrl.IndexOf(Constants.CountServiceApiSearchTerm, StringComparison.InvariantCultureIgnoreCase);
                                var endIndex = startIndex + Constants.CountServiceApiSearchTerm.Length;
                                // Example: if the term has length 5 and starts at index 10, the
                                // URL is cut to its first 15 characters. A term found at index 0,
                                // or not found at all (index -1), leaves the URL unchanged.
                                if (startIndex > 0 && endIndex <= readingConfirmationUrl.Length)
                                    DatabaseFactory.CurrentDatabase().WebServiceSettings.Items[webServiceSettingsItem].ReadingConfirmationUrl = readingConfirmationUrl.Substring(0, endIndex);
                            }
                        }

                        // Both collections are snapshotted first. confirmationRemarksHashSet holds
                        // the ids of remarks that have at least one non-Disabled confirmation, of
                        // any fragment type.
                        var remarks = DatabaseFactory.CurrentDatabase().Remarks.Items.Select(remark => remark.Value).ToList();
                        var confirmationRemarks = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Where(confirmation => confirmation.Value.State != ConfirmationState.Disabled).Select(confirmation => confirmation.Value.RemarkId).ToList();
                        var confirmationRemarksHashSet = new HashSet<Guid>(confirmationRemarks);

                        foreach (var remark in remarks)
                        {
                            // A remark requires a read confirmation exactly when such a
                            // confirmation exists. Its stored confirmations are then normalized,
                            // with the current status update's Id as the fragment id.
                            remark.RequiredConfirmation = confirmationRemarksHashSet.Contains(remark.RemarkId) ? ConfirmationType.Read : ConfirmationType.None;
                            await AddOrUpdateRemarkConfirmation(
                                remark.RemarkId,
                                remark.RegistrationId,
                                remark.ViewedAt,
                                remark.StatusUpdate != null,
                                remark.StatusUpdate?.Id,
                                remark.StatusUpdate?.ViewedAt,
                                remark.ResolveMessage != null,
                                remark.ResolveMessage?.ViewedAt,
                                false);
                        }

                        var historicRemarks = DatabaseFactory.CurrentDatabase().Remarks.History.Select(remark => remark.Value).ToList();

                        foreach (var historicRemark in historicRemarks)
                        {
                            // ShowStatusFirst is set only when the entry has a status update, or
                            // failing that a resolve message, using
                            // Helper.AreNullableDateTimeNotEqual on the two viewed times. With
                            // neither, the entry keeps its current value.
                            if (historicRemark.StatusUpdate != null)
                                historicRemark.ShowStatusFirst = Helper.AreNullableDateTimeNotEqual(historicRemark.ViewedAt, historicRemark.StatusUpdate.ViewedAt);
                            else if (historicRemark.ResolveMessage != null)
                                historicRemark.ShowStatusFirst = Helper.AreNullableDateTimeNotEqual(historicRemark.ViewedAt, historicRemark.ResolveMessage.ViewedAt);

                            // History entries pass OriginStatusUpdateId instead of Id, and
                            // remarkFromHistory true, which lets Enabled confirmations be moved to
                            // Pending with type Read.
                            await AddOrUpdateRemarkConfirmation(
                                historicRemark.RemarkId,
                                historicRemark.RegistrationId,
                                historicRemark.ViewedAt,
                                historicRemark.StatusUpdate != null,
                                historicRemark.StatusUpdate?.OriginStatusUpdateId,
                                historicRemark.StatusUpdate?.ViewedAt,
                                historicRemark.ResolveMessage != null,
                                historicRemark.ResolveMessage?.ViewedAt,
                                true);
                        }

                        // Confirmations are reloaded once, after all of the in-place edits made by
                        // AddOrUpdateRemarkConfirmation above.
                        await DatabaseFactory.CurrentDatabase().LoadRemarkConfirmationsAsync(true);
                    }
                }
            };

        /// <summary>
        /// Returns the key of the entry enumerated last, which is the highest version as long as
        /// the entries stay in ascending order; with the current table that is 2.1.0.
        /// </summary>
        public Version GetLatestVersion()
        {
            return _versionHistory.Last().Key;
        }

        /// <summary>
        /// Skips entries while their key is at or below the stored version, then runs the rest in
        /// order. SkipWhile stops testing after its first false result, so once one step runs, all
        /// later steps run too, even though the 2.0.0 step changes where the stored version is read
        /// from. Example: stored 1.1.0 runs 1.2.0, 2.0.0 and 2.1.0, while stored 2.1.0 runs
        /// nothing.
        /// </summary>
        public async Task Update()
        {
            var versionHistory = _versionHistory
                                 .SkipWhile(keyValuePair => keyValuePair.Key.CompareTo(GetCurrentPersistentStorageVersion()) <= 0);

            foreach (var versionMigration in versionHistory)
            {
                // A null step is passed over; its key still counts for the skip test and for the
                // latest version.
                if (versionMigration.Value != null)
                    await versionMigration.Value();
            }

            // The latest version is written only after the steps have completed. An exception from
            // a step leaves the stored version where it was, and on an up-to-date store the same
            // version is simply written again.
            DatabaseFactory.CurrentDatabase().ApplicationSettings.PersistentStorageVersion = GetLatestVersion();
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Rewrites the localized texts inside Reason, Message, StatusUpdate Message and
        /// ResolveMessage Message blocks, replacing the line-break indicator with its JSON-escaped
        /// newline form. The patterns match line by line, so they expect indented JSON with one
        /// entry per line.
        /// </summary>
        private static string ReplaceRemarkLineBreaks(string remarksJsonString)
        {
            // The local function takes the text, a pattern, and the number of the group whose
            // captures hold the text values. It edits a working copy while iterating over captures
            // found in the unedited text.
            string func((string, string, int) data)
            {
                var replacements = 0;
                var parsedValue = data.Item1;
                
                // Regex.Matches runs on the string as it was passed in, so capture indexes refer
                // to that original text and not to parsedValue after earlier edits.
                foreach (Match match in Regex.Matches(parsedValue, data.Item2, RegexOptions.Multiline))
                {
                    foreach (Capture capture in match.Groups[data.Item3].Captures)
                    {
                        // JsonConvert.SerializeObject lässt je nach Plattform und Ziel wohl auch einfache Anführungszeichen für Steuerzeichen als Ergebnis zu, 
                        //  die in der JSON als unerlaubt erkannt werden. Deswegen die beiden nachfolgenden Zeilen.

                        var lineBreakIndicator = JsonConvert.SerializeObject(Constants.DefaultLineBreakIndicator).Replace("\"", String.Empty);
                        // JSON serialization of Environment.NewLine produces escape sequences
                        // instead of raw control characters, which keeps the surrounding string
                        // literal valid once the value is inserted.
                        var lineBreakCharacters = JsonConvert.SerializeObject(Environment.NewLine, Formatting.Indented).Replace("\"", String.Empty);

                        var replacedValue = capture.Value.Replace(lineBreakIndicator, lineBreakCharacters);
                        // Each capture's original index is shifted by replacements, the total
                        // length change so far. Example: if the first capture of length 20 grew to
                        // 24, replacements becomes 4, and a later capture at original index 150 is
                        // cut out at 154.
                        var beforeReplacedValue = parsedValue.Substring(0, capture.Index + replacements);
                        var afterReplacedValue = parsedValue.Substring(capture.Index + capture.Length + replacements);
                        
                        parsedValue = beforeReplacedValue + replacedValue + afterReplacedValue;
                        
                        // A replacement that shrinks the text makes the running total smaller or
                        // negative, which shifts later indexes to the left.
                        replacements += replacedValue.Length - capture.Length;
                    }
                }
                
                return parsedValue;
            }

            var replacedRemarksListJsonString = remarksJsonString;
            // Groups 3 and 4 both name the innermost quoted text; the StatusUpdate and
            // ResolveMessage patterns contain one extra leading group, which moves that text group
            // from 3 to 4. Each pass works on the output of the previous one.
            replacedRemarksListJsonString = func((replacedRemarksListJsonString, ".+Reason\".*:.*{\\s?\\n.*AllTextStrings.+{.*\\n.*:((.*\"(.*)\".\\s?\\n)*)\\s*}", 3));
            replacedRemarksListJsonString = func((replacedRemarksListJsonString, ".+Message\".*:.*{\\s?\\n.*AllTextStrings.+{.*\\n.*:((.*\"(.*)\".\\s?\\n)*)\\s*}", 3));
            replacedRemarksListJsonString = func((replacedRemarksListJsonString, ".+StatusUpdate\".*:.*{(.*\\n)*.*.+Message\".*:.*{\\s?\\n.*AllTextStrings.+{.*\\n.*:((.*\"(.*)\".\\s?\\n)*)\\s*}", 4));
            replacedRemarksListJsonString = func((replacedRemarksListJsonString, ".+ResolveMessage\".*:.*{(.*\\n)*.*.+Message\".*:.*{\\s?\\n.*AllTextStrings.+{.*\\n.*:((.*\"(.*)\".\\s?\\n)*)\\s*}", 4));

            return replacedRemarksListJsonString;
        }

        /// <summary>
        /// Reads a timestamp preference stored as ticks: as a long on Android and as numeric text
        /// elsewhere. A missing value gives zero ticks, and non-numeric text makes Convert.ToInt64
        /// throw.
        /// </summary>
        private static DateTime GetDateTime(string key)
        {
            long interim;
            if (DeviceFactory.IsAndroid)
                interim = EssentialsFactory.CurrentEssentials().GetPreference(key, 0L);
            else
            {
                var interimAsString = EssentialsFactory.CurrentEssentials().GetPreference(key, string.Empty);
                interim = string.IsNullOrWhiteSpace(interimAsString) ? 0 : Convert.ToInt64(interimAsString);
            }

            // The sign carries the kind: a negative value holds negated UTC ticks, and a
            // non-negative value holds ticks of unspecified kind. Example: -5000 gives 5000 ticks
            // of kind Utc, while 5000 gives 5000 ticks of kind Unspecified.
            return interim < 0 ? new DateTime(-interim, DateTimeKind.Utc) : new DateTime(interim);
        }

        /// <summary>
        /// Turns the stored notification array into ScheduledNotification records tied to
        /// registrationId, keeping only those still due in the future. Blank text yields an empty
        /// list.
        /// </summary>
        private static IEnumerable<ScheduledNotification> ParseScheduledNotifications(string jsonString, Guid registrationId)
        {
            var parsedScheduledNotifications = new List<ScheduledNotification>();

            if (string.IsNullOrWhiteSpace(jsonString))
                return parsedScheduledNotifications;

            var scheduledNotificationsJArray = JArray.Parse(jsonString);

            foreach (JObject scheduledNotificationJObject in scheduledNotificationsJArray)
            {
                var dueDate = scheduledNotificationJObject.GetValue<DateTime>("DueDate");

                // DueDate is compared with DateTime.UtcNow as read, and a notification due at or
                // before that moment is dropped.
                if (dueDate <= DateTime.UtcNow)
                    continue;

                var id = scheduledNotificationJObject.GetValue<int>("Id");
                // RemarkId must parse or Guid.Parse throws. StatusId is optional and becomes null
                // when it is missing or unparsable.
                var remarkId = Guid.Parse(scheduledNotificationJObject.GetValue<string>("RemarkId"));
                var statusId = Guid.TryParse(scheduledNotificationJObject.GetValue<string>("StatusId"), out var guid) ?
                    (Guid?)guid
                    : null;
                var message = scheduledNotificationJObject.GetValue<string>("Message");
                var title = scheduledNotificationJObject.GetValue<string>("Title");
                var remarkStatusTypeString = scheduledNotificationJObject.GetValue<string>("RemarkStatusType");

                // The status type name is matched case-insensitively, and an unknown name makes
                // Enum.Parse throw.
                var remarkStatusType = (NotificationRemarkStatusType)Enum.Parse(typeof(NotificationRemarkStatusType), remarkStatusTypeString, true);

                parsedScheduledNotifications.Add(new ScheduledNotification(id, registrationId, remarkId, statusId, dueDate, message, title, remarkStatusType));
            }

            return parsedScheduledNotifications;
        }

        /// <summary>
        /// Pairs a parsed remark with the confirmation state read from its
        /// ReadingConfirmationState; the 2.0.0 step needs that state to build a RemarkConfirmation.
        /// </summary>
        private struct RemarkParsingResult
        {
            public RemarkBase Remark { get; set; }
            public ConfirmationState ConfirmationState { get; set; }
        }

        /// <summary>
        /// Builds a Remark for each element of the stored remark array, with its dates, status
        /// update, resolve message, localizations and category restrictions. An unparsable id, date
        /// text or enum name throws and aborts the whole parse. Blank input yields an empty list.
        /// </summary>
        private static IEnumerable<RemarkParsingResult> ParseRemarks(string remarksJson, Guid registrationId)
        {
            var parsedRemarks = new List<RemarkParsingResult>();

            if (string.IsNullOrWhiteSpace(remarksJson))
                return parsedRemarks;

            var remarksJArray = JArray.Parse(remarksJson);

            foreach (JObject remarkObject in remarksJArray)
            {
                var remarkId = Guid.Parse(remarkObject.GetValue<string>("Id"));
                // The remark's own id serves as the source id of its start and end times.
                var startTime = ParseRemarkDateTime(remarkObject.GetValue<JObject>("StartTime"), remarkId, RemarkDateTimeSource.StartTime);
                var endTime = ParseRemarkDateTime(remarkObject.GetValue<JObject>("EndTime"), remarkId, RemarkDateTimeSource.EndTime);
                var statusUpdate = ParseStatusUpdate(remarkObject, remarkId);
                // The resolve message receives the remark's end time, which it turns into its own
                // invisible start time.
                var resolveMessage = ParseResolveMessage(remarkObject, remarkId, endTime.UtcValue, endTime.Localization);
                // LastUpdate must match Constants.RemarksFileLastUpdateFormat exactly or
                // ParseExact throws.
                var lastUpdate = DateTime.ParseExact(
                    remarkObject.GetValue<string>("LastUpdate"),
                    Constants.RemarksFileLastUpdateFormat,
                    null);

                var readingConfirmationState = remarkObject.GetValue<string>("ReadingConfirmationState");
                // State names are matched case-insensitively. The state also decides the remark's
                // required confirmation below: Disabled gives None and every other state gives
                // Read.
                var confirmationState = (ConfirmationState)Enum.Parse(typeof(ConfirmationState), readingConfirmationState, true);

                var localizedReasons = ParseLocalizations(remarkObject.GetValue<JObject>("Reason"));

                var message = remarkObject.GetValue<JObject>("Message");

                var localizedMessages = ParseLocalizations(message);
                // Links come from a Links object when there is one and otherwise from the Message
                // object itself; either object needs AllLinks for any replacement to happen.
                localizedMessages = ReplaceLinks(remarkObject.GetValue<JObject>("Links") ?? message, localizedMessages);

                DateTime? viewedAt;
                
                // ViewedAt appears in two shapes: a plain nullable date, or an object holding
                // UtcValue. The plain read is tried first, and when it throws the object form is
                // read instead.
                try
                {
                    viewedAt = remarkObject.GetValue<DateTime?>("ViewedAt");
                }
                catch (Exception)
                {
                    viewedAt = GetParsedNullableDateTime(remarkObject.GetValue<JObject>("ViewedAt"));
                }
                
                // v2.12.1 added support for displaying the categories assigned to the remark
                // Since we migrate remarks and they could have been in storage from the earlier version (<2.12.1) we need special handling of category ids when loading remarks
                // CategorieIds may not be present as we load data from old version (<2.12.1)
                var categoryIdsFromJson = remarkObject.GetValue<JArray>("CategorieIds");
                var categoryIds = new List<string>();
                if (categoryIdsFromJson != null)
                    foreach (var categoryId in categoryIdsFromJson)
                    {
                        categoryIds.Add(categoryId.ToObject<string>());
                    }

                var remark = new Remark(
                    remarkId,
                    registrationId,
                    viewedAt,
                    lastUpdate,            
                    startTime,
                    endTime,
                    statusUpdate,
                    resolveMessage,
                    confirmationState == ConfirmationState.Disabled?ConfirmationType.None:ConfirmationType.Read);

                foreach (var keyValuePair in localizedReasons)
                {
                    var cultureName = keyValuePair.Key;
                    var reasonText = keyValuePair.Value;
                    // Messages are looked up by each reason culture, so a culture with a reason
                    // but no message makes the indexer throw KeyNotFoundException. Each
                    // localization gets a fresh Guid.
                    var messageText = localizedMessages[cultureName];

                    var reason = new RemarkLocalization(Guid.NewGuid(), remarkId, cultureName, reasonText, messageText);
                    remark.Localizations.AddOrUpdate(reason.Id, reason);
                }

                // v2.12.1 added support for displaying the categories assigned to the remark
                // Since we migrate remarks and they could have been in storage from the earlier version (<2.12.1) we need special handling of category ids when loading remarks
                foreach (var categoryId in categoryIds)
                {
                  var categoryLocalization = new RemarkCategoryRestriction(Guid.NewGuid(), remarkId,  categoryId);                 
                  // Restrictions are keyed by category id, so a repeated id in CategorieIds keeps
                  // a single restriction.
                  remark.CategoryRestrictions.AddOrUpdate(categoryLocalization.CategoryId, categoryLocalization);
                }

                parsedRemarks.Add(new RemarkParsingResult {Remark = remark, ConfirmationState = confirmationState});
            }

            return parsedRemarks;
        }

        /// <summary>
        /// Works like ParseRemarks, but builds HistoryRemark records. Their dates, status update,
        /// resolve message, localizations and categories are copied into history types under a
        /// fresh history id per entry.
        /// </summary>
        private static IEnumerable<RemarkParsingResult> ParseHistoryRemarks(string remarksJson, Guid registrationId)
        {
            var parsedRemarks = new List<RemarkParsingResult>();

            if (string.IsNullOrWhiteSpace(remarksJson))
                return parsedRemarks;

            var remarksJArray = JArray.Parse(remarksJson);

            foreach (JObject remarkObject in remarksJArray)
            {
                // A new historyId is drawn for each entry, so parsing the same text twice yields
                // different ids; the remark id is kept from the JSON.
                var historyId = Guid.NewGuid();
                var remarkId = Guid.Parse(remarkObject.GetValue<string>("Id"));
                var startTime = ParseRemarkDateTime(remarkObject.GetValue<JObject>("StartTime"), historyId, RemarkDateTimeSource.StartTime);
                // The parsed start and end times are copied field by field into
                // RemarkHistoryDateTime, keeping their own ids and the historyId as their source.
                var remarkStartTime = new RemarkHistoryDateTime(startTime.Id, startTime.SourceId, startTime.SourceFragment, startTime.UtcValue, startTime.Localization, startTime.IsVisible);
                var endTime = ParseRemarkDateTime(remarkObject.GetValue<JObject>("EndTime"), historyId, RemarkDateTimeSource.EndTime);
                var remarkEndTime = new RemarkHistoryDateTime(endTime.Id, endTime.SourceId, endTime.SourceFragment, endTime.UtcValue, endTime.Localization, endTime.IsVisible);
                var statusUpdate = ParseStatusUpdate(remarkObject, remarkId);

                HistoryStatusUpdate remarkStatusUpdate = null;
                if (statusUpdate != null)
                {
                    // The status update is parsed with the remark id and then cloned under a new
                    // id owned by the history entry; the original status update id is passed along
                    // as the third argument.
                    remarkStatusUpdate = new HistoryStatusUpdate(
                        Guid.NewGuid(),
                        historyId,
                        statusUpdate.Id,
                        statusUpdate.ViewedAt);

                    // Localizations are cloned one by one with new ids that point at the cloned
                    // status update.
                    foreach (var statusUpdateLocalization in statusUpdate.Localizations)
                    {
                        var statusUpdateLocalizationClone = new HistoryStatusUpdateLocalization(
                            Guid.NewGuid(),
                            remarkStatusUpdate.Id,
                            statusUpdateLocalization.Value.Culture,
                            statusUpdateLocalization.Value.Message);

                        remarkStatusUpdate.Localizations.AddOrUpdate(statusUpdateLocalizationClone.Id, statusUpdateLocalizationClone);
                    }
                }

                var resolveMessage = ParseResolveMessage(remarkObject, remarkId, remarkEndTime.UtcValue, remarkEndTime.Localization);
                HistoryResolveMessage remarkResolveMessage = null;
                if (resolveMessage != null)
                {
                    var resolveMessageId = Guid.NewGuid();
                    // The resolve message gets a new id of its own. Its end time keeps the parsed
                    // value and visibility, while its start time is again taken from the remark
                    // end time and marked invisible.
                    var resolveMessageEndTime = new RemarkHistoryDateTime(Guid.NewGuid(), resolveMessageId, RemarkDateTimeSource.ResolveMessageEndTime, resolveMessage.EndTime.UtcValue, resolveMessage.EndTime.Localization, resolveMessage.EndTime.IsVisible);
                    var resolveMessageStartTime = new RemarkHistoryDateTime(Guid.NewGuid(), resolveMessageId, RemarkDateTimeSource.ResolveMessageStartTime, remarkEndTime.UtcValue, remarkEndTime.Localization, false);

                    remarkResolveMessage = new HistoryResolveMessage(
                        resolveMessageId,
                        historyId,
                        resolveMessage.ViewedAt,
                        resolveMessageEndTime,
                        resolveMessageStartTime);

                    foreach (var resolveMessageLocalization in resolveMessage.Localizations)
                    {
                        var resolveMessageLocalizationClone = new HistoryResolveMessageLocalization(
                            Guid.NewGuid(),
                            resolveMessageId,
                            resolveMessageLocalization.Value.Culture,
                            resolveMessageLocalization.Value.Message);

                        remarkResolveMessage.Localizations.AddOrUpdate(resolveMessageLocalizationClone.Id, resolveMessageLocalizationClone);
                    }
                }

                var lastUpdate = DateTime.ParseExact(
                    remarkObject.GetValue<string>("LastUpdate"),
                    Constants.RemarksFileLastUpdateFormat,
                    null);

                var readingConfirmationState = remarkObject.GetValue<string>("ReadingConfirmationState");
                var confirmationState = (ConfirmationState)Enum.Parse(typeof(ConfirmationState), readingConfirmationState, true);

                var localizedReasons = ParseLocalizations(remarkObject.GetValue<JObject>("Reason"));

                var message = remarkObject.GetValue<JObject>("Message");

                var localizedMessages = ParseLocalizations(message);
                localizedMessages = ReplaceLinks(remarkObject.GetValue<JObject>("Links") ?? message, localizedMessages);

                DateTime? viewedAt;
                try
                {
                    viewedAt = remarkObject.GetValue<DateTime?>("ViewedAt");
                }
                catch (Exception)
                {
                    viewedAt = GetParsedNullableDateTime(remarkObject.GetValue<JObject>("ViewedAt"));
                }

                // v2.12.1 added support for displaying the categories assigned to the remark
                // Since we migrate remarks and they could have been in storage from the earlier version (<2.12.1) we need special handling of category ids when loading remarks
                // Categories may not be present as we load data from old version (<2.12.1)
                //
                // v2.19.0 added support for displaying the categories assigned to the history remark
                // Since we migrate history remarks and they could have been in storage from the earlier version (<2.19.0) we need special handling of category ids and localisations when loading remarks
                // CategorieIds may not be present as we load data from old version (<2.19.0)
                // CategoryLocalizations may differ between present remark and those in history
                var categoryIdsFromJson = remarkObject.GetValue<JArray>("CategorieIds");
                var categoryLocalizationsFromJson = remarkObject.GetValue<JObject>("CategoryLocalizations");
                var categoryIds = new List<string>();
                var remarkCategoryLocalizations = new Dictionary<string, Dictionary<string,string>>();

                if (categoryIdsFromJson != null)
                    foreach (var categoryId in categoryIdsFromJson)
                    {
                        categoryIds.Add(categoryId.ToObject<string>());
                    }

                // The category localizations map each category id to a dictionary of key/value
                // texts. When the conversion fails, the exception goes to CloudLogger and the map
                // stays empty, which drops the categories below instead of aborting the parse.
                if (categoryLocalizationsFromJson != null)
                {
                     try
                    {
                        remarkCategoryLocalizations = categoryLocalizationsFromJson.ToObject<Dictionary<string, Dictionary<string,string>>>();
                    }
                    catch (Exception serializationException)
                    {
                        CloudLogger.LogException(serializationException, "D850");
                        // dirty, should happen only for corrupted history entries, since this is only used by a history remark
                    }
                }

                // History remarks get false as their last constructor argument, whereas current
                // remarks derive it from their confirmation state.
                var remark = new HistoryRemark(
                    historyId,
                    remarkId,
                    registrationId,
                    viewedAt,
                    lastUpdate,
                    remarkStartTime,
                    remarkEndTime,
                    remarkStatusUpdate,
                    remarkResolveMessage,
                    false);

                foreach (var keyValuePair in localizedReasons)
                {
                    var cultureName = keyValuePair.Key;
                    var reasonText = keyValuePair.Value;
                    var messageText = localizedMessages[cultureName];

                    // Unlike current remarks, history texts have the line-break indicator replaced
                    // by Environment.NewLine here. A reason culture without a message still throws
                    // KeyNotFoundException.
                    var reason = new HistoryRemarkLocalization(
                        Guid.NewGuid(),
                        historyId,
                        cultureName,
                        reasonText.Replace(Constants.DefaultLineBreakIndicator, Environment.NewLine),
                        messageText.Replace(Constants.DefaultLineBreakIndicator, Environment.NewLine));   

                    remark.Localizations.AddOrUpdate(reason.Id, reason);                                       
                }

                // v2.12.1 added support for displaying the categories assigned to the remark
                // v2.19.0 added support for displaying the categories assigned to a history remark 
                foreach (var categoryId in categoryIds)
                {
                    var historyCategory = new HistoryRemarkCategory(Guid.NewGuid(), historyId, categoryId); // category might be historic, since categories are not historized this way, we need to new ID always
                    // A category is kept only when the localization map has an entry for its id.
                    // Categories without one are skipped, which is every category when the map
                    // failed to load.
                    var categoryLocalizationExists = remarkCategoryLocalizations.TryGetValue(categoryId, out var categoryHistoryLocalization);

                    if (categoryLocalizationExists)
                    {
                        foreach (var localization in categoryHistoryLocalization)
                        {
                            var historyCategoryLocalization = new RemarkHistoryCategoryLocalization(Guid.NewGuid(),
                                historyCategory.CategoryHistoryId, localization.Key, localization.Value);
                            // Each key/value pair of the category's map becomes a localization
                            // owned by the category's history id.
                            historyCategory.Localizations.AddOrUpdate(historyCategoryLocalization.Id,
                                historyCategoryLocalization);
                        }

                        // Categories are keyed by category id, so for a repeated id the last one
                        // wins.
                        remark.Categories.AddOrUpdate(historyCategory.CategoryId, historyCategory);
                    }
                }

                parsedRemarks.Add(new RemarkParsingResult {Remark = remark, ConfirmationState = confirmationState});
            }

            return parsedRemarks;
        }

        /// <summary>
        /// Returns null when the remark has no status update object or reading it throws. Otherwise
        /// it builds the StatusUpdate with the id from the JSON, one localization per culture, and
        /// the viewed time in either of its two shapes.
        /// </summary>
        private static StatusUpdate ParseStatusUpdate(JObject remarkObject, Guid remarkId)
        {
            JObject statusUpdateObject;

            try
            {
                statusUpdateObject = remarkObject.GetValue<JObject>("StatusUpdate");
            }
            catch (Exception)
            {
                statusUpdateObject = null;
            }                        

            if (statusUpdateObject == null)
                return null;

            // Only the lookup of the object itself is guarded; a status update without a parsable
            // Id makes Guid.Parse throw.
            var statusUpdateId = Guid.Parse(statusUpdateObject.GetValue<string>("Id"));
            var message = statusUpdateObject.GetValue<JObject>("Message");

            var localizedMessages = ParseLocalizations(message);
            localizedMessages = ReplaceLinks(statusUpdateObject.GetValue<JObject>("Links") ?? message, localizedMessages);

            DateTime? viewedAt;
            try
            {
                viewedAt = statusUpdateObject.GetValue<DateTime?>("ViewedAt");
            }
            catch (Exception)
            {
                viewedAt = GetParsedNullableDateTime(statusUpdateObject.GetValue<JObject>("ViewedAt"));
            }

            var status = new StatusUpdate(statusUpdateId, remarkId, viewedAt);

            foreach (var keyValuePair in localizedMessages)
            {
                var statusLocalization = new StatusUpdateLocalization(Guid.NewGuid(), statusUpdateId, keyValuePair.Key, keyValuePair.Value);
                status.Localizations.AddOrUpdate(statusLocalization.Id, statusLocalization);
            }

            return status;
        }

        /// <summary>
        /// Returns null when the remark has no resolve message. Otherwise it builds the
        /// ResolveMessage under a fresh Guid and does not read an id from the JSON; its end time
        /// comes from the JSON, while its start time is created from the remark's end time and
        /// marked invisible.
        /// </summary>
        private static ResolveMessage ParseResolveMessage(JObject remarkObject, Guid remarkId, DateTime remarkEndTimeUtcValue, TimeLocalization remarkEndTimeLocalization)
        {
            var resolveMessageObject = remarkObject.GetValue<JObject>("ResolveMessage");

            if (resolveMessageObject == null)
                return null;

            var resolveMessageId = Guid.NewGuid();
            var message = resolveMessageObject.GetValue<JObject>("Message");

            var localizedMessages = ParseLocalizations(message);
            localizedMessages = ReplaceLinks(resolveMessageObject.GetValue<JObject>("Links") ?? message, localizedMessages);

            var endTime = ParseRemarkDateTime(resolveMessageObject.GetValue<JObject>("EndTime"), resolveMessageId, RemarkDateTimeSource.ResolveMessageEndTime);
            DateTime? viewedAt;
            
            try
            {
                viewedAt = resolveMessageObject.GetValue<DateTime?>("ViewedAt");
            }
            catch (Exception)
            {
                viewedAt = GetParsedNullableDateTime(resolveMessageObject.GetValue<JObject>("ViewedAt"));
            }

            var resolveMessage = new ResolveMessage(resolveMessageId, remarkId, viewedAt, endTime, new RemarkDateTime(Guid.NewGuid(), resolveMessageId, RemarkDateTimeSource.ResolveMessageStartTime, remarkEndTimeUtcValue, remarkEndTimeLocalization, false));

            foreach (var keyValuePair in localizedMessages)
            {
                var resolveMessageLocalization = new ResolveMessageLocalization(Guid.NewGuid(), resolveMessageId, keyValuePair.Key, keyValuePair.Value);
                resolveMessage.Localizations.AddOrUpdate(resolveMessageLocalization.Id, resolveMessageLocalization);
            }

            return resolveMessage;
        }

        /// <summary>
        /// Reads the Localization name case-insensitively into TimeLocalization, together with
        /// IsVisible and UtcValue, and wraps them with a fresh id, the owning source id and the
        /// fragment the time belongs to. An unknown localization name makes Enum.Parse throw.
        /// </summary>
        private static RemarkDateTime ParseRemarkDateTime(JObject value, Guid sourceId, RemarkDateTimeSource sourceFragment)
        {
            var localizationString = value.GetValue<string>("Localization");
            var localization = (TimeLocalization)Enum.Parse(typeof(TimeLocalization), localizationString, true);
            var isVisible = value.GetValue<bool>("IsVisible");
            var utcValue = value.GetValue<DateTime>("UtcValue");

            return new RemarkDateTime(Guid.NewGuid(), sourceId, sourceFragment, utcValue, localization, isVisible);
        }

        /// <summary>
        /// Flattens the AllTextStrings object into a culture-to-text dictionary, calling ToString
        /// on each token to get its text.
        /// </summary>
        private static Dictionary<string, string> ParseLocalizations(JObject value)
        {
            var localizedTexts = value.GetValue<JObject>("AllTextStrings");
            var parsedLocalizations = new Dictionary<string, string>();

            foreach (var keyValuePair in localizedTexts)
            {
                var culture = keyValuePair.Key;
                var text = keyValuePair.Value.ToString();

                parsedLocalizations.Add(culture, text);
            }

            return parsedLocalizations;
        }

        /// <summary>
        /// For each culture in AllLinks, wraps every parenthesized occurrence of each link in URI
        /// markup. Example: with link x, the text "see (x)" becomes "see [URI="x"]x[/URI]".
        /// Cultures without text are skipped, and the same dictionary is changed and returned.
        /// </summary>
        private static Dictionary<string, string> ReplaceLinks(JObject value, Dictionary<string, string> localizations)
        {
            // Without an AllLinks object the texts come back untouched.
            var allLinks = value.GetValue<JObject>("AllLinks");

            if (allLinks == null)
                return localizations;

            foreach (var keyValuePair in allLinks)
            {
                var culture = keyValuePair.Key;
                // Each culture's value is an array of link strings; it is turned back into JSON
                // text and deserialized as string[].
                var links = JsonConvert.DeserializeObject<string[]>(keyValuePair.Value.ToString());
                
                foreach (var link in links)
                {
                    if (localizations.TryGetValue(culture, out var localization))
                    {
                        var text = localization.Replace($"({link})", $"[URI=\"{link}\"]{link}[/URI]");

                        localizations[culture] = text;
                    }
                }
            }

            return localizations;
        }

        /// <summary>
        /// Reads the object form of a viewed time: null stays null, and otherwise the UtcValue
        /// field is returned.
        /// </summary>
        private static DateTime? GetParsedNullableDateTime(JObject value)
        {
            if (value == null)
                return null;

            var utcValue = value.GetValue<DateTime>("UtcValue");

            return utcValue;
        }

        #endregion Helper functions

        #region Migration helper for removing unsafe historic persistence of remark and corresponding confirmation

        /// <summary>
        /// Normalizes the stored confirmations of one remark for the 2.1.0 step. It first adjusts
        /// the Remark-fragment confirmation, then creates or adjusts the StatusUpdate and Resolve
        /// confirmations, deriving their states from the remark confirmation. Without a
        /// Remark-fragment confirmation nothing is changed, even when a status update or resolve
        /// message exists.
        /// </summary>
        private static async Task AddOrUpdateRemarkConfirmation(
            Guid remarkId, 
            Guid registrationId, 
            DateTime? remarkViewedAt,
            bool hasStatusUpdate, 
            Guid? statusUpdateId,
            DateTime? statusUpdateViewedAt,
            bool hasResolveMessage,
            DateTime? resolveMessageViewedAt,
            bool remarkFromHistory)
        {
            // migration of upcoming PersistentStorage 2.1
            
            var remarkConfirmation = DatabaseFactory
                .CurrentDatabase().Remarks.Confirmations.FirstOrDefault(
                    confirmation =>
                        confirmation.Value.RemarkId == remarkId &&
                        confirmation.Value.FragmentType == RemarkFragmentType.Remark).Value;

            if (remarkConfirmation == null) // no confirmation, but less risk to do it twice, since once persisted remarks will not be loaded again
            {
                return;
            }

            // A Disabled remark confirmation keeps its state and has its type set to None.
            if (remarkConfirmation.State == ConfirmationState.Disabled)
            {
                remarkConfirmation.State = ConfirmationState.Disabled;
                remarkConfirmation.Type = ConfirmationType.None;
            }
            else if (remarkConfirmation.State == ConfirmationState.Pending && remarkConfirmation.Type == ConfirmationType.None) // worst case of error history, reset update to correct version
            {
                // Pending with type None: a viewed remark becomes a read confirmation stamped with
                // the viewed time, while an unviewed one is set back to Enabled. Example:
                // Pending/None viewed at t becomes Pending/Read with read, displayed and affected
                // times all set to t.
                if (remarkViewedAt.HasValue)
                {
                    remarkConfirmation.Type = ConfirmationType.Read;
                    remarkConfirmation.ReadTimestamp = remarkViewedAt;
                    remarkConfirmation.DisplayedTimestamp = remarkViewedAt;
                    remarkConfirmation.AffectedTimestamp = remarkViewedAt;
                }
                else
                {
                    remarkConfirmation.State = ConfirmationState.Enabled;
                }
            }
            else if (remarkConfirmation.State == ConfirmationState.Confirmed)
            {
                // Confirmed always becomes type Read, and all three timestamps are overwritten
                // with the viewed time, which may be null.
                remarkConfirmation.Type = ConfirmationType.Read;   
                remarkConfirmation.ReadTimestamp = remarkViewedAt;
                remarkConfirmation.DisplayedTimestamp = remarkViewedAt;
                remarkConfirmation.AffectedTimestamp = remarkViewedAt;
            }
            else if (remarkFromHistory && 
                remarkConfirmation.State == ConfirmationState.Enabled) // remark from history doesn't know anything about the confirmation, sad, but true. Let's try to find out and get the correct numbers back
            {
                // Only history entries reach this branch. An Enabled confirmation becomes Pending
                // with type Read, and only the timestamps that are still empty get the viewed
                // time. The Pending/None branch is checked before this one, so it takes precedence
                // for history entries as well.
                remarkConfirmation.Type = ConfirmationType.Read; 
                remarkConfirmation.State = ConfirmationState.Pending;

                if (!remarkConfirmation.ReadTimestamp.HasValue)
                {
                    remarkConfirmation.ReadTimestamp = remarkViewedAt;
                }
                
                if (!remarkConfirmation.DisplayedTimestamp.HasValue)
                {
                    remarkConfirmation.DisplayedTimestamp = remarkViewedAt;
                }

                if (!remarkConfirmation.AffectedTimestamp.HasValue)
                {
                    remarkConfirmation.AffectedTimestamp = remarkViewedAt;
                }
            }
            
            if (hasStatusUpdate)
            {
                // The status confirmation is matched on remark id, fragment type and fragment id
                // together, so each status update id has a confirmation of its own.
                var statusConfirmation = DatabaseFactory
                    .CurrentDatabase().Remarks.Confirmations.FirstOrDefault(
                        confirmation =>
                            confirmation.Value.RemarkId == remarkId &&
                            confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate &&
                            confirmation.Value.FragmentId == statusUpdateId).Value;

                if (statusConfirmation == null) // no confirmation, but less risk to do it twice, since once persisted remarks will not be loaded again
                {
                    // A new status confirmation is Disabled with type None when the remark
                    // confirmation is Disabled. Otherwise it starts Enabled, and a viewed status
                    // update turns it into Pending/Read with read and affected times set to the
                    // view time. Example: remark Enabled and status viewed at t give Pending/Read
                    // stamped t.
                    var statusConfirmationState = ConfirmationState.Disabled;
                    var statusConfirmationType = ConfirmationType.None;
                    DateTime? readTimestamp = null;
                    DateTime? affectedTimestamp = null;

                    if (remarkConfirmation.State == ConfirmationState.Disabled)
                    {
                        statusConfirmationState = ConfirmationState.Disabled;
                        statusConfirmationType = ConfirmationType.None;

                    }
                    else
                    {
                        statusConfirmationState = ConfirmationState.Enabled;
                        if (statusUpdateViewedAt != null)
                        {
                            statusConfirmationType = ConfirmationType.Read;
                            statusConfirmationState = ConfirmationState.Pending;
                            readTimestamp = statusUpdateViewedAt;
                            affectedTimestamp = statusUpdateViewedAt;
                        }                    
                    }

                    // Argument order follows the constructor: the affected time comes before the
                    // displayed time, and the read time comes last.
                    var statusConfirmationInstance  = new RemarkConfirmation(Guid.NewGuid(), registrationId, remarkId, RemarkFragmentType.StatusUpdate, statusUpdateId, statusConfirmationState, statusConfirmationType, affectedTimestamp, statusUpdateViewedAt, readTimestamp);
                    await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(statusConfirmationInstance.Id, statusConfirmationInstance, false);
                }
                else if (remarkConfirmation.State != ConfirmationState.Disabled && statusUpdateViewedAt != null && statusConfirmation.Type != ConfirmationType.Read)
                { 
                    // An existing status confirmation for a viewed status update under a
                    // non-Disabled remark is switched to Read. Enabled moves to Pending and other
                    // states stay; the read time is overwritten, while displayed and affected
                    // times are filled only when empty.
                    statusConfirmation.Type = ConfirmationType.Read;
                    statusConfirmation.State = statusConfirmation.State == ConfirmationState.Enabled ? ConfirmationState.Pending : statusConfirmation.State;                  
                    statusConfirmation.ReadTimestamp = statusUpdateViewedAt;
                    statusConfirmation.DisplayedTimestamp = statusConfirmation.DisplayedTimestamp != null ? statusConfirmation.DisplayedTimestamp : statusUpdateViewedAt;
                    statusConfirmation.AffectedTimestamp = statusConfirmation.AffectedTimestamp != null ? statusConfirmation.AffectedTimestamp : statusUpdateViewedAt;
                }
                else if (remarkFromHistory && statusConfirmation.State == ConfirmationState.Enabled) // statusupdate from history doesn't know anything about the confirmation, sad, but true. Let's try to find out and get the correct numbers back
                {
                    // Otherwise, for history entries, an Enabled status confirmation becomes
                    // Pending with type Read, and only empty timestamps are filled.
                    statusConfirmation.Type = ConfirmationType.Read;
                    statusConfirmation.State = ConfirmationState.Pending;

                    if (!statusConfirmation.ReadTimestamp.HasValue)
                    {
                        statusConfirmation.ReadTimestamp = statusUpdateViewedAt;
                    }

                    if (!statusConfirmation.DisplayedTimestamp.HasValue)
                    {
                        statusConfirmation.DisplayedTimestamp = statusUpdateViewedAt;
                    }

                    if (!statusConfirmation.AffectedTimestamp.HasValue)
                    {
                        statusConfirmation.AffectedTimestamp = statusUpdateViewedAt;
                    }                                    
                }
            }
            
            if (hasResolveMessage)
            {
                // The resolve confirmation is matched on remark id and fragment type only, in line
                // with the single ResolveMessage a remark carries.
                var resolveConfirmation = DatabaseFactory
                    .CurrentDatabase().Remarks.Confirmations.FirstOrDefault(
                        confirmation =>
                            confirmation.Value.RemarkId == remarkId &&
                            confirmation.Value.FragmentType == RemarkFragmentType.Resolve).Value;

                if (resolveConfirmation == null) // no confirmation, but less risk to do it twice, since once persisted remarks will not be loaded again
                {
                    // New resolve confirmations follow the same rules as new status confirmations,
                    // with a null fragment id.
                    var resolveConfirmationState = ConfirmationState.Disabled;
                    var resolveConfirmationType = ConfirmationType.None;
                    DateTime? readTimestamp = null;
                    DateTime? affectedTimestamp = null;

                    if (remarkConfirmation.State == ConfirmationState.Disabled)
                    {
                        resolveConfirmationState = ConfirmationState.Disabled;
                        resolveConfirmationType = ConfirmationType.None;
                    }
                    else
                    {
                        resolveConfirmationState = ConfirmationState.Enabled;

                        if (resolveMessageViewedAt != null)
                        {
                            resolveConfirmationType = ConfirmationType.Read;
                            resolveConfirmationState = ConfirmationState.Pending;
                            readTimestamp = resolveMessageViewedAt;
                            affectedTimestamp = resolveMessageViewedAt;
                        }
                    }

                    var resolveConfirmationInstance = new RemarkConfirmation(Guid.NewGuid(), registrationId, remarkId, RemarkFragmentType.Resolve, null, resolveConfirmationState, resolveConfirmationType, affectedTimestamp, resolveMessageViewedAt, readTimestamp);
                    await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(resolveConfirmationInstance.Id, resolveConfirmationInstance, false);
                }
                else if (remarkConfirmation.State != ConfirmationState.Disabled && resolveMessageViewedAt != null && resolveConfirmation.Type != ConfirmationType.Read)
                {
                    // This is the same in-place update as for status confirmations, driven by the
                    // resolve message's view time.
                    resolveConfirmation.Type = ConfirmationType.Read;
                    resolveConfirmation.State = resolveConfirmation.State == ConfirmationState.Enabled ? ConfirmationState.Pending : resolveConfirmation.State;
                    resolveConfirmation.ReadTimestamp = resolveMessageViewedAt;
                    resolveConfirmation.DisplayedTimestamp = resolveConfirmation.DisplayedTimestamp != null ? resolveConfirmation.DisplayedTimestamp : resolveMessageViewedAt;
                    resolveConfirmation.AffectedTimestamp = resolveConfirmation.AffectedTimestamp != null ? resolveConfirmation.AffectedTimestamp : resolveMessageViewedAt;
                }
                else if (remarkFromHistory && resolveConfirmation.State == ConfirmationState.Enabled)
                {
                    // For history entries, an Enabled resolve confirmation becomes Pending with
                    // type Read, and only its empty timestamps take the resolve message's view
                    // time.
                    resolveConfirmation.Type = ConfirmationType.Read;
                    resolveConfirmation.State = ConfirmationState.Pending;

                    if (!resolveConfirmation.ReadTimestamp.HasValue)
                    {
                        resolveConfirmation.ReadTimestamp = resolveMessageViewedAt;
                    }

                    if (!resolveConfirmation.DisplayedTimestamp.HasValue)
                    {
                        resolveConfirmation.DisplayedTimestamp = resolveMessageViewedAt;
                    }

                    if (!resolveConfirmation.AffectedTimestamp.HasValue)
                    {
                        resolveConfirmation.AffectedTimestamp = resolveMessageViewedAt;
                    }                    
                }
            }
        }
        #endregion
    }
}
