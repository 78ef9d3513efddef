/*
 * Applies a managed configuration model to the local database: application settings first, then
 * the registrations it describes, then the remark history offset and the category subscriptions.
 * Parse(model) runs these steps in order. ParseRegistrations turns the top-level fields and three
 * JSON array strings into registration models, and UpdateRegistrations matches those against
 * stored registrations, reusing matches and creating pending ones. The order matters:
 * UpdateRegistrations writes a remarks settings entry per registration, which the history-offset
 * step then looks up. The list of registrations is also reused to collect category ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Models;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using ManagedConfigurationModel = PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    /// <summary>
    /// Static helpers that write configuration values into DatabaseFactory.CurrentDatabase(), plus
    /// an instance entry point that forwards to whatever IManagedConfiguration implementation the
    /// DependencyService returns.
    /// </summary>
    public class ManagedConfiguration : IManagedConfiguration
    {
        /// <summary>
        /// Shared instance for callers that need an IManagedConfiguration object; it holds no state
        /// of its own.
        /// </summary>
        public static ManagedConfiguration Instance = new ManagedConfiguration();

        /// <summary>
        /// Resolves the IManagedConfiguration registered with Xamarin.Forms DependencyService and
        /// awaits its Parse; this method does not read any configuration values itself.
        /// </summary>
        public async Task Parse()
        {
            await DependencyService.Get<IManagedConfiguration>().Parse();
        }

        /// <summary>
        /// Steps run in a fixed order: settings, registration models, stored registrations, history
        /// offset, categories. Each step reads the database again through
        /// DatabaseFactory.CurrentDatabase().
        /// </summary>
        public static async Task Parse(Models.ManagedConfiguration managedConfiguration)
        {
            ParseApplicationSettings(managedConfiguration);
            var registrations = ParseRegistrations(managedConfiguration);

            // Must finish before the remark group lookup below, because UpdateRegistrations adds
            // or replaces the Remarks.Settings entry that is looked up there.
            await UpdateRegistrations(registrations);

            // Only a RemarkGroupIdString that parses as a Guid reaches this block; otherwise no
            // history offset is set here.
            if (Guid.TryParse(managedConfiguration.RemarkGroupIdString, out var remarkGroupId))
            {
                // FirstOrDefault on key/value pairs gives a default pair whose Value is null when
                // nothing matches, which is why the next check tests remarkGroup.Value.
                var remarkGroup = DatabaseFactory.CurrentDatabase().RemarkGroups.Items.FirstOrDefault(remarkGroupKeyValuePair => remarkGroupKeyValuePair.Value.Id == remarkGroupId);

                // The offset is set only if the group exists and its registration already has a
                // remarks settings entry; if either is missing, this step does nothing.
                if (remarkGroup.Value != null && DatabaseFactory.CurrentDatabase().Remarks.Settings.TryGetValue(remarkGroup.Value.RegistrationId, out var remarkSettings))
                    remarkSettings.HistoryExpirationOffset = managedConfiguration.HistoryOffset;
            }

            // Merges the top-level category list with every registration's own list into one
            // ';'-separated string. string.Join treats null entries as empty, so a missing list
            // only adds an empty segment, and that segment is filtered out below.
            var categories = new[]
                {
                    managedConfiguration.Categories,
                    string.Join(";", registrations.Select(registration => registration.CategoryIDs))
                };
            // The HashSet drops duplicate ids. Ids are trimmed before the set compares them, so "
            // a" and "a" count as the same entry.
            var categoryIds = new HashSet<string>(string.Join(";", categories)
                .Split(';')
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(categoryId =>
                    {
                        categoryId = categoryId.Trim();

                        // Guid-form ids are converted to the URL-safe base64 form, presumably the
                        // form the stored subscriptions use. The 16 Guid bytes give 24 base64
                        // characters ending in "==". '+' becomes '-', '/' becomes '_', and the
                        // padding is trimmed, which leaves 22 characters. Any id that is not a
                        // Guid is kept as it is after trimming.
                        if (Guid.TryParse(categoryId, out var id))
                            categoryId = Convert.ToBase64String(id.ToByteArray()).Replace("+", "-").Replace("/", "_").TrimEnd('=');

                        return categoryId;
                    })
                .ToArray());

            // When no category ids are configured at all, this block is skipped, and subscriptions
            // that came from managed configuration are left unchanged.
            if (categoryIds.Any())
            {
                // Lookup from category id to its registration id, used to attach new subscriptions
                // to a registration.
                var categoryAndRegistrationIds = DatabaseFactory.CurrentDatabase().Categorizations.GetCategoryAndRegistrationIds();

                // ToList takes a snapshot of the subscriptions, so removing entries inside the
                // loop does not change the sequence being enumerated.
                var subscriptions = DatabaseFactory.CurrentDatabase()
                                                   .Categorizations.CategorySubscriptions.Where(subscription => subscription.Value.Source == CategorySubscriptionSource.ManagedConfiguration)
                                                   .Select(subscription => subscription.Value)
                                                   .ToList();

                // Compares stored managed subscriptions with the wanted set. Ids that are still
                // wanted are removed from the set, so afterwards the set holds only ids to add.
                // Unwanted ones are deleted and their registration is flagged as changed.
                foreach (var subscription in subscriptions)
                {
                    if (categoryIds.Contains(subscription.CategoryId))
                    {
                        categoryIds.Remove(subscription.CategoryId);
                    }
                    else
                    {
                        await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.TryRemoveAsync(subscription.CategoryId);
                        Categories.CategorizationManager.RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Add(subscription.RegistrationId);
                    }
                }

                // Every id left in the set is written with AddOrUpdateAsync. If an id already
                // exists under another source, it is overwritten with ManagedConfiguration as its
                // source.
                foreach (var categoryId in categoryIds)
                {
                    // A category with no known registration is stored under Guid.Empty rather than
                    // being skipped.
                    var registrationId = categoryAndRegistrationIds.TryGetValue(categoryId, out var id) ? id : Guid.Empty;

                    // The registration is flagged as changed only for subscriptions that did not
                    // exist yet; re-writing an existing key does not count as a change.
                    if (!DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.ContainsKey(categoryId))
                        Categories.CategorizationManager.RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Add(registrationId);

                    await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(categoryId, new CategorySubscription(categoryId, registrationId, false, CategorySubscriptionSource.ManagedConfiguration));
                }
            }
        }

        /// <summary>
        /// Copies the global settings. Language and remark language are applied only when they are
        /// not blank, and the theme only when it is in range. SendErrorLogs and CustomUpdateSource
        /// are overwritten every time, even with false or empty values.
        /// </summary>
        private static void ParseApplicationSettings(Models.ManagedConfiguration managedConfiguration)
        {
            // CheckCulture turns the configured value into a culture, and only its two-letter
            // language code is stored.
            if (!string.IsNullOrWhiteSpace(managedConfiguration.DefaultAppLanguage))
                DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage = Helper.CheckCulture(managedConfiguration.DefaultAppLanguage).TwoLetterISOLanguageName;

            if (!string.IsNullOrWhiteSpace(managedConfiguration.RemarkDisplayLanguage))
                DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage = managedConfiguration.RemarkDisplayLanguage;

            // Accepts only values from 0 up to the largest defined ThemeType value. For example,
            // with theme values 0 to 2, a DefaultTheme of 3 or -1 leaves the current theme as it
            // is. The Cast<int> relies on ThemeType having int as its underlying type.
            if (managedConfiguration.DefaultTheme >= 0 && managedConfiguration.DefaultTheme <= Enum.GetValues(typeof(Themes.Models.ThemeType)).Cast<int>().Max())
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = (Themes.Models.ThemeType)managedConfiguration.DefaultTheme;

            DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs = managedConfiguration.SendErrorLogs;

            // Each Allow setting maps to a Prevent flag with the opposite meaning. Allowing clears
            // the bit with &= ~flag, and denying sets it with |=; other bits in Flags stay as they
            // are.
            if (managedConfiguration.AllowChangingSendingErrorLogs)
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.PreventChangingSendErrorLogs;
            }
            else
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags |= ApplicationSettingsFlags.PreventChangingSendErrorLogs;
            }

            if (managedConfiguration.AllowEmailRegistration)
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.PreventRegistrationByMail;
            }
            else
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags |= ApplicationSettingsFlags.PreventRegistrationByMail;
            }

            if (managedConfiguration.AllowCodeRegistration)
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.PreventRegistrationByCode;
            }
            else
            {
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags |= ApplicationSettingsFlags.PreventRegistrationByCode;
            }

            DatabaseFactory.CurrentDatabase().ApplicationSettings.CustomUpdateSource = managedConfiguration.UpdateSource;
        }

        /// <summary>
        /// Builds at most one registration from the top-level fields, then adds one for each valid
        /// entry in the codeRegistrations, emailRegistrations and intuneRegistrations JSON arrays,
        /// in that order.
        /// </summary>
        private static List<ManagedConfigurationModel.RegistrationBase> ParseRegistrations(Models.ManagedConfiguration managedConfiguration)
        {
            var registrations = new List<ManagedConfigurationModel.RegistrationBase>();

            // The parsed id is used twice below: first to choose the email-with-group branch, then
            // as the optional group for an Intune registration.
            var remarkGroupIdSuccessful = Guid.TryParse(managedConfiguration.RemarkGroupIdString, out var remarkGroupId);

            // The top-level fields are checked in priority order, and only the first match is
            // used: a code; then an email address with a valid remark group id; then an Intune
            // application id and redirect URI; then an email address alone. For example, a code
            // and an email address together give only a code registration.
            if (!string.IsNullOrWhiteSpace(managedConfiguration.Code))
            {
                registrations.Add(new ManagedConfigurationModel.CodeRegistration(managedConfiguration.Code, managedConfiguration.AllowLogout, managedConfiguration.HistoryOffset, managedConfiguration.Categories, managedConfiguration.SupportEmailAddress));
            }
            else if (remarkGroupIdSuccessful && !string.IsNullOrWhiteSpace(managedConfiguration.EmailAddress))
            {
                registrations.Add(new ManagedConfigurationModel.EmailRegistration(managedConfiguration.EmailAddress, remarkGroupId, managedConfiguration.Region, managedConfiguration.AllowLogout, managedConfiguration.HistoryOffset, managedConfiguration.Categories, managedConfiguration.SupportEmailAddress));
            }
            else if (!string.IsNullOrWhiteSpace(managedConfiguration.IntuneRedirectUri) && !string.IsNullOrWhiteSpace(managedConfiguration.IntuneApplicationId))
            {
                registrations.Add(new ManagedConfigurationModel.IntuneRegistration(managedConfiguration.IntuneApplicationId, managedConfiguration.IntuneRedirectUri, managedConfiguration.EmailAddress, managedConfiguration.ActiveDirectoryEmailAttributeKey, remarkGroupIdSuccessful ? remarkGroupId : (Guid?)null, managedConfiguration.ActiveDirectoryRemarkGroupAttributeKey, managedConfiguration.AllowLogout, managedConfiguration.HistoryOffset, managedConfiguration.Categories, managedConfiguration.SupportEmailAddress));
            }
            else if (!string.IsNullOrWhiteSpace(managedConfiguration.EmailAddress))
            {
                registrations.Add(new ManagedConfigurationModel.EmailRegistration(managedConfiguration.EmailAddress, null, managedConfiguration.Region, managedConfiguration.AllowLogout, managedConfiguration.HistoryOffset, managedConfiguration.Categories, managedConfiguration.SupportEmailAddress));
            }

            // Each array is parsed inside its own try. If an element is bad, the error is logged,
            // and the entries of that array added so far are kept while the rest are skipped. The
            // other two arrays are still parsed.
            if (!string.IsNullOrWhiteSpace(managedConfiguration.CodeRegistrations))
            {
                try
                {
                    // Cast<JObject> throws when an element is not a JSON object, which ends the
                    // loop through the catch below.
                    foreach (var registration in JArray.Parse(managedConfiguration.CodeRegistrations).Cast<JObject>())
                    {
                        // Empty objects such as {} are skipped without logging.
                        if (registration.HasValues == false)
                            continue;

                        // Returns null when the entry lacks a code, and such entries are dropped
                        // quietly instead of being logged.
                        var codeRegistration = ParseCodeRegistration(registration, managedConfiguration);

                        if (codeRegistration != null)
                            registrations.Add(codeRegistration);
                    }
                }
                catch
                {
                    CloudLogger.LogException(new FormatException("Invalid value for managed configuration setting 'codeRegistrations'"), "533F");
                }
            }

            if (!string.IsNullOrWhiteSpace(managedConfiguration.EmailRegistrations))
            {
                try
                {
                    foreach (var registration in JArray.Parse(managedConfiguration.EmailRegistrations).Cast<JObject>())
                    {
                        if (registration.HasValues == false)
                            continue;

                        var emailRegistration = ParseEmailRegistration(registration, managedConfiguration);

                        if (emailRegistration != null)
                            registrations.Add(emailRegistration);
                    }
                }
                catch
                {
                    CloudLogger.LogException(new FormatException("Invalid value for managed configuration setting 'emailRegistrations'"), "1D22");
                }
            }

            if (!string.IsNullOrWhiteSpace(managedConfiguration.IntuneRegistrations))
            {
                try
                {
                    foreach (var registration in JArray.Parse(managedConfiguration.IntuneRegistrations).Cast<JObject>())
                    {
                        if (registration.HasValues == false)
                            continue;

                        var intuneRegistration = ParseIntuneRegistration(registration, managedConfiguration);

                        if (intuneRegistration != null)
                            registrations.Add(intuneRegistration);
                    }
                }
                catch
                {
                    CloudLogger.LogException(new FormatException("Invalid value for managed configuration setting 'intuneRegistrations'"), "1740");
                }
            }

            return registrations;
        }

        /// <summary>
        /// Reconciles the registration models with stored registrations. Stored non-removed
        /// registrations from managed configuration or Unknown source are removal candidates by
        /// default. Each model either reuses a matching stored registration, which is taken off
        /// that candidate list, or creates a new Pending one. Ids still on the list at the end are
        /// reported through ShowRegistrationInvalidInfo.
        /// </summary>
        private static async Task UpdateRegistrations(IEnumerable<ManagedConfigurationModel.RegistrationBase> registrations)
        {
            var currentRegistrations = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.Where(item => item.Value.RegistrationStatus != RegistrationStatus.Removed
                                                                                                                       && (item.Value.RegistrationSource == RegistrationSource.ManagedConfiguration || item.Value.RegistrationSource == RegistrationSource.Unknown))
                                                      .ToArray();
            var registrationIdsToRemove = currentRegistrations.Select(currentRegistration => currentRegistration.Value.RegistrationId).ToList();

            // Each branch below sets this before the remarks settings are written at the end of
            // the loop body.
            var registrationId = Guid.Empty;

            foreach (var registration in registrations)
            {
                if (registration is ManagedConfigurationModel.CodeRegistration codeRegistration)
                {
                    // A code match ignores the source, so a registration whose source is not
                    // managed configuration can be matched, and it is switched to
                    // ManagedConfiguration below. Removing its id from the candidate list then has
                    // no effect, because it was never on it.
                    var currentRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations
                                                             .FirstOrDefault(item => item.Value.Code == codeRegistration.Code && DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(item.Value.RegistrationId, out var parentItem) && parentItem.RegistrationStatus != RegistrationStatus.Removed);

                    if (currentRegistration.Value == null)
                    {
                        registrationId = Guid.NewGuid();
                        
                        // A new registration needs two records under the same new id: the parent
                        // entry in Items and the method-specific entry.
                        await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(registrationId, new RemarkGroupRegistration(registrationId, RegistrationMethod.Code, RegistrationSource.ManagedConfiguration, RegistrationStatus.Pending, DateTime.UtcNow, string.Empty, registration.AllowLogout, registration.SupportEmailAddress));
                        await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.AddOrUpdateAsync(registrationId, new CodeRegistration(registrationId, codeRegistration.Code, string.Empty));
                    }
                    else
                    {
                        registrationId = currentRegistration.Value.RegistrationId;
                        registrationIdsToRemove.Remove(registrationId);

                        // The indexer is expected to succeed here, because the match above already
                        // found this id in Items through TryGetValue.
                        var registrationItem = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];
                        registrationItem.RegistrationSource = RegistrationSource.ManagedConfiguration;
                        registrationItem.AllowLogout = registration.AllowLogout;
                        registrationItem.SupportEmailAddress = registration.SupportEmailAddress;
                    }
                }
                else if (registration is ManagedConfigurationModel.EmailRegistration emailRegistration)
                {
                    if (emailRegistration.RemarkGroupId != null)
                    {
                        // Matches on remark group alone, whatever the method. A stored
                        // registration for the same group is reused only if it is an email
                        // registration with the same address; otherwise the last branch creates a
                        // second registration.
                        var currentRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items
                                                                 .FirstOrDefault(item => item.Value.RemarkGroupId == emailRegistration.RemarkGroupId &&
                                                                                         item.Value.RegistrationStatus != RegistrationStatus.Removed);

                        if (currentRegistration.Value == null)
                        {
                            registrationId = Guid.NewGuid();

                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(registrationId, new RemarkGroupRegistration(registrationId, RegistrationMethod.Mail, RegistrationSource.ManagedConfiguration, RegistrationStatus.Pending, DateTime.UtcNow, string.Empty, registration.AllowLogout, registration.SupportEmailAddress, emailRegistration.RemarkGroupId));
                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.AddOrUpdateAsync(registrationId, new EmailRegistration(registrationId, emailRegistration.EmailAddress, emailRegistration.Region, string.Empty)); 
                        }
                        else if (currentRegistration.Value.RegistrationMethod == RegistrationMethod.Mail &&
                                 DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.TryGetValue(currentRegistration.Value.RegistrationId, out var emailRegistrationItem) &&
                                 emailRegistrationItem.EmailAddress == emailRegistration.EmailAddress)
                        {
                            registrationId = currentRegistration.Value.RegistrationId;
                            registrationIdsToRemove.Remove(registrationId);

                            currentRegistration.Value.RegistrationSource = RegistrationSource.ManagedConfiguration;
                            currentRegistration.Value.AllowLogout = registration.AllowLogout;
                            currentRegistration.Value.SupportEmailAddress = registration.SupportEmailAddress;

                            // A blank configured region keeps the stored region instead of
                            // clearing it.
                            if (!string.IsNullOrWhiteSpace(emailRegistration.Region))
                                emailRegistrationItem.Region = emailRegistration.Region;
                        }
                        else
                        {
                            // The existing registration for the group is left in place. If it came
                            // from managed configuration, its id stays on the removal list.
                            registrationId = Guid.NewGuid();

                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(registrationId, new RemarkGroupRegistration(registrationId, RegistrationMethod.Mail, RegistrationSource.ManagedConfiguration, RegistrationStatus.Pending, DateTime.UtcNow, string.Empty, registration.AllowLogout, registration.SupportEmailAddress, emailRegistration.RemarkGroupId));
                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.AddOrUpdateAsync(registrationId, new EmailRegistration(registrationId, emailRegistration.EmailAddress, emailRegistration.Region, string.Empty));
                        }
                    }
                    else
                    {
                        // Without a group id, registrations are matched by email address. Unlike
                        // the code and Intune matches, only registrations with managed
                        // configuration or Unknown source can match.
                        var currentRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations
                                                                 .FirstOrDefault(item => item.Value.EmailAddress == emailRegistration.EmailAddress &&
                                                                 DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(item.Value.RegistrationId, out var registrationItem) &&
                                                                 (registrationItem.RegistrationSource == RegistrationSource.ManagedConfiguration || registrationItem.RegistrationSource == RegistrationSource.Unknown) &&
                                                                 registrationItem.RegistrationStatus != RegistrationStatus.Removed);

                        if (currentRegistration.Value == null)
                        {
                            registrationId = Guid.NewGuid();
                            
                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(registrationId, new RemarkGroupRegistration(registrationId, RegistrationMethod.Mail, RegistrationSource.ManagedConfiguration, RegistrationStatus.Pending, DateTime.UtcNow, string.Empty, registration.AllowLogout, registration.SupportEmailAddress));
                            await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.AddOrUpdateAsync(registrationId, new EmailRegistration(registrationId, emailRegistration.EmailAddress, emailRegistration.Region, string.Empty));
                        }
                        else
                        {
                            registrationId = currentRegistration.Value.RegistrationId;
                            registrationIdsToRemove.Remove(registrationId);

                            var registrationItem = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];
                            registrationItem.RegistrationSource = RegistrationSource.ManagedConfiguration;
                            registrationItem.AllowLogout = registration.AllowLogout;
                            registrationItem.SupportEmailAddress = registration.SupportEmailAddress;
                        }
                    }
                    
                }
                else if (registration is ManagedConfigurationModel.IntuneRegistration intuneRegistration)
                {
                    // Intune registrations are identified by application id plus redirect URI; the
                    // user attribute names and email address are updated on the stored entry.
                    var currentRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations
                                                             .FirstOrDefault(item => item.Value.IntuneApplicationId == intuneRegistration.ApplicationId &&
                                                             item.Value.IntuneRedirectUri == intuneRegistration.RedirectUri &&
                                                             DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(item.Value.RegistrationId, out var registrationItem) &&
                                                             registrationItem.RegistrationStatus != RegistrationStatus.Removed);

                    if (currentRegistration.Value == null)
                    {
                        registrationId = Guid.NewGuid();

                        await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(registrationId, new RemarkGroupRegistration(registrationId, RegistrationMethod.Intune, RegistrationSource.ManagedConfiguration, RegistrationStatus.Pending, DateTime.UtcNow, string.Empty, registration.AllowLogout, registration.SupportEmailAddress, intuneRegistration.RemarkGroupId));
                        // The fixed email address is stored only when no directory email attribute
                        // name is configured, so an empty attribute name means the configured
                        // address is used.
                        await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations.AddOrUpdateAsync(registrationId, new IntuneRegistration(registrationId, intuneRegistration.ApplicationId, intuneRegistration.RedirectUri, intuneRegistration.ActiveDirectoryEmailAddressField, intuneRegistration.ActiveDirectoryRemarkGroupIdField, string.Empty, string.Empty, string.Empty, string.IsNullOrWhiteSpace(intuneRegistration.ActiveDirectoryEmailAddressField) ? intuneRegistration.EmailAddress : string.Empty));
                    }
                    else
                    {
                        registrationId = currentRegistration.Value.RegistrationId;
                        registrationIdsToRemove.Remove(registrationId);

                        currentRegistration.Value.EmailUserAttributeName = intuneRegistration.ActiveDirectoryEmailAddressField;
                        currentRegistration.Value.RemarkGroupUserAttributeName = intuneRegistration.ActiveDirectoryRemarkGroupIdField;

                        // Matches the rule used on creation: a configured email attribute name
                        // leaves the stored address as it is.
                        if (string.IsNullOrWhiteSpace(intuneRegistration.ActiveDirectoryEmailAddressField))
                            currentRegistration.Value.EmailAddress = intuneRegistration.EmailAddress;

                        var registrationItem = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];
                        registrationItem.RegistrationSource = RegistrationSource.ManagedConfiguration;
                        registrationItem.AllowLogout = registration.AllowLogout;
                        registrationItem.SupportEmailAddress = registration.SupportEmailAddress;
                    }
                }

                // Every processed registration gets a new RemarksSettings object carrying this
                // registration's history offset, which replaces any stored settings for that id.
                await DatabaseFactory.CurrentDatabase().Remarks.Settings.AddOrUpdateAsync(registrationId, new RemarksSettings(registrationId, registration.HistoryOffset));
            }

            // Ids still in the list were managed registrations that no current configuration entry
            // matched.
            RegistrationManager.ShowRegistrationInvalidInfo(registrationIdsToRemove, Properties.Resources.RegistrationsRemoved);

            // While the IsFirstStart flag is set, automatic registrations are not started from
            // here.
            if (!DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags.HasFlag(ApplicationSettingsFlags.IsFirstStart))
                await RegistrationManager.ExecuteAutomaticRegistrations();
        }

        /// <summary>
        /// Returns null when the "code" value is blank or missing; the other values fall back to
        /// the top-level configuration.
        /// </summary>
        private static ManagedConfigurationModel.RegistrationBase ParseCodeRegistration(JObject registration, Models.ManagedConfiguration managedConfiguration)
        {
            var code = registration.GetValue<string>("code");

            if (string.IsNullOrWhiteSpace(code))
                return null;

            var baseInfo = ParseRegistrationBaseInformation(registration, managedConfiguration);

            return new ManagedConfigurationModel.CodeRegistration(code, baseInfo.AllowLogout, baseInfo.HistoryOffset, baseInfo.CategoryIDs, baseInfo.SupportEmailAddress);
        }

        private static ManagedConfigurationModel.RegistrationBase ParseEmailRegistration(JObject registration, Models.ManagedConfiguration managedConfiguration)
        {
            // Without an address the entry is dropped. A "remarkgroupId" that is missing or not a
            // Guid gives a null group, so the email registration is matched by address.
            var emailAddress = registration.GetValue<string>("emailAddress");

            if (string.IsNullOrWhiteSpace(emailAddress))
                return null;

            var remarkGroupIdSuccessful = Guid.TryParse(registration.GetValue<string>("remarkgroupId"), out var remarkGroupId);
            var region = registration.GetValue<string>("region");
            var baseInfo = ParseRegistrationBaseInformation(registration, managedConfiguration);

            return new ManagedConfigurationModel.EmailRegistration(emailAddress, remarkGroupIdSuccessful ? remarkGroupId : (Guid?)null, region, baseInfo.AllowLogout, baseInfo.HistoryOffset, baseInfo.CategoryIDs, baseInfo.SupportEmailAddress);
        }

        private static ManagedConfigurationModel.RegistrationBase ParseIntuneRegistration(JObject registration, Models.ManagedConfiguration managedConfiguration)
        {
            var applicationId = registration.GetValue<string>("mdmApplicationId");
            var redirectUri = registration.GetValue<string>("mdmRedirectUri");
            var remarkGroupIdString = registration.GetValue<string>("remarkgroupId");
            var emailAddress = registration.GetValue<string>("emailAddress");
            var adRemarkGroup = registration.GetValue<string>("adRemarkgroup");
            var adEmail = registration.GetValue<string>("adEmail");

            // && binds tighter than ||. The entry is dropped if the application id or redirect URI
            // is blank, if both the group id and the directory group attribute are blank, or if
            // both the email address and the directory email attribute are blank.
            if (string.IsNullOrWhiteSpace(applicationId) || string.IsNullOrWhiteSpace(redirectUri) || string.IsNullOrWhiteSpace(remarkGroupIdString) && string.IsNullOrWhiteSpace(adRemarkGroup)
                || string.IsNullOrWhiteSpace(emailAddress) && string.IsNullOrWhiteSpace(adEmail))
                return null;

            // A group id string that is present but not a valid Guid is not rejected; it becomes
            // null, as long as a directory group attribute passed the check above.
            var remarkGroupIdSuccessful = Guid.TryParse(remarkGroupIdString, out var remarkGroupId);
            var baseInfo = ParseRegistrationBaseInformation(registration, managedConfiguration);

            return new ManagedConfigurationModel.IntuneRegistration(applicationId, redirectUri, emailAddress, adEmail, remarkGroupIdSuccessful ? remarkGroupId : (Guid?)null, adRemarkGroup, baseInfo.AllowLogout, baseInfo.HistoryOffset, baseInfo.CategoryIDs, baseInfo.SupportEmailAddress);
        }

        /// <summary>
        /// Each of the four values comes from the entry when its key is present, and from the
        /// top-level configuration otherwise. For example, with a top-level HistoryOffset of 30,
        /// {"code":"A","historyOffset":7} gives 7, and {"code":"B"} gives 30. A key that is present
        /// but holds null still overrides the default.
        /// </summary>
        private static ManagedConfigurationModel.RegistrationBase ParseRegistrationBaseInformation(JObject registration, Models.ManagedConfiguration managedConfiguration)
        {
            var allowLogout = managedConfiguration.AllowLogout;

            if (registration.ContainsKey("allowLogout"))
                allowLogout = registration.GetValue<bool>("allowLogout");

            var historyOffset = managedConfiguration.HistoryOffset;

            if (registration.ContainsKey("historyOffset"))
                historyOffset = registration.GetValue<int>("historyOffset");

            var categoryIDs = managedConfiguration.Categories;

            if (registration.ContainsKey("categories"))
                categoryIDs = registration.GetValue<string>("categories");

            var supportEmailAddress = managedConfiguration.SupportEmailAddress;

            if (registration.ContainsKey("supportEmailAddress"))
                supportEmailAddress = registration.GetValue<string>("supportEmailAddress");

            // The RegistrationBase returned here only carries the four values; each caller copies
            // them into its specific registration model.
            return new ManagedConfigurationModel.RegistrationBase(allowLogout, historyOffset, categoryIDs, supportEmailAddress);
        }
    }
}
