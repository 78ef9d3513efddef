/*
 * Turns a downloaded remarks XML document for one registration into stored remarks, localizations,
 * category restrictions and confirmation records. ParseRemarksFile drives the whole process. It
 * first upgrades older files through a chain of embedded XSLT stylesheets, then reads settings and
 * licence data, and skips everything if the file's lastUpdate equals the stored one. Each remark
 * that passes the registration restrictions and is new or changed is rebuilt from its tag, keeping
 * any earlier ViewedAt values, and its confirmations are created or adjusted. Stored remarks
 * absent from the file, or failing its restrictions, are removed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Remarks.Transformation;
using PRIRADEX.bellatia.MobileClient.Security;
using PRIRADEX.bellatia.MobileClient.Services.Models;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    /// <summary>
    /// Stateless apart from the line-break marker below. Every member works on
    /// DatabaseFactory.CurrentDatabase() for the registration being parsed.
    /// </summary>
    public static class RemarksParser
    {
        #region Private Fields

        /// <summary>
        /// Set from the file's settings on each ParseRemarksFile call before any ParseLocalization
        /// call, which depends on it. It is static, so every parse shares the same value.
        /// </summary>
        private static string _lineBreakIndicator;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when at least one remark was written or deleted. Returns false for a
        /// missing root, an unparsable version, or an unchanged file lastUpdate. Any other
        /// malformed content, such as a missing required element or a date in the wrong format,
        /// surfaces as an exception from First, ParseExact or Guid.
        /// </summary>
        public static async Task<bool> ParseRemarksFile(Guid registrationId, XDocument remarksFile)
        {
            if (remarksFile?.Root == null)
            {
                return false;
            }

            // The lowercase attribute name is tried first, and "Version" is only read when
            // "version" is absent.
            var versionString = remarksFile.Root.Attribute("version")?.Value ?? remarksFile.Root.Attribute("Version")?.Value;

            if (string.IsNullOrWhiteSpace(versionString) || !Version.TryParse(versionString, out var remarksFileVersion))
            {
                return false;
            }

            // Files older than the newest supported data version are upgraded before any element
            // is read. UpdateRemarksFile itself stops early when the version already reaches the
            // latest one in VersionHistory.
            if (Version.Parse(Constants.MaxCompatibleDataVersion) > remarksFileVersion)
            {
                remarksFile = UpdateRemarksFile(remarksFile, remarksFileVersion);
            }

            var settingsTag = remarksFile.Root.Descendants("settings").First();

            // The marker must be known before any localization text is parsed, because
            // ParseLocalization replaces it with Environment.NewLine.
            _lineBreakIndicator = settingsTag.Descendants("lineBreakIndicator").FirstOrDefault()?.Value ?? Constants.DefaultLineBreakIndicator;

            var fileLastUpdateString = settingsTag.Descendants("lastUpdate").First().Value;
            // A null format provider makes ParseExact use the current culture together with the
            // fixed format constant.
            var lastUpdateValue = DateTime.ParseExact(fileLastUpdateString, Constants.RemarksFileLastUpdateFormat, null);

            // An unchanged file timestamp means nothing in the file can differ from what is
            // stored. In that case the licence data, URL and remarks are all left untouched.
            if (DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].LastUpdate == lastUpdateValue)
            {
                return false;
            }

            var licenceTag = remarksFile.Root.Descendants("licence").First();

            var remarkGroup = DatabaseFactory.CurrentDatabase().RemarkGroups.Items[registrationId];

            remarkGroup.CustomerId = licenceTag.Descendants("customerId").First().Value;
            remarkGroup.Licencee = licenceTag.Descendants("registeredName").First().Value;

            // The count service URL is read only from settings. It is needed later by whatever
            // sends reading confirmations for this registration.
            DatabaseFactory.CurrentDatabase().WebServiceSettings.Items[registrationId].ReadingConfirmationUrl = settingsTag.Descendants("countServiceUrl").First().Value;

            var remarksTags = remarksFile.Root.Descendants("remarks").Descendants("remark").ToArray();
            var remarksUpdated = false;
            // Starts as every stored remark id of this registration. Each remark tag that passes
            // its restrictions is taken out of the list, so the ids left at the end belong to
            // remarks the file no longer delivers to this user.
            var remarksToDelete = DatabaseFactory.CurrentDatabase().Remarks.Items.Where(remark => remark.Value.RegistrationId == registrationId).Select(remark => remark.Value.RemarkId).ToList();
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.Select(subscription => subscription.Value.CategoryId);

            foreach (var remarkTag in remarksTags)
            {
                // A remark failing the domain or code restrictions is skipped and keeps its id in
                // remarksToDelete. An already stored copy is therefore removed.
                if (RemarkRestrictionsMet(registrationId, remarkTag))
                {
                    var remarkId = new Guid(remarkTag.Attribute("id").Value);
                    
                    remarksToDelete.Remove(remarkId);

                    var lastUpdateString = remarkTag.Descendants("lastUpdate").First().Value;
                    var remarkLastUpdate = DateTime.ParseExact(lastUpdateString, Constants.RemarksFileLastUpdateFormat, null);

                    // Only unknown remarks, or those whose own lastUpdate differs from the stored
                    // one, are rebuilt. Unchanged remarks keep their stored object and
                    // confirmations as they are.
                    if (!DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(remarkId, out var storedRemark) || storedRemark.LastUpdate != remarkLastUpdate)
                    {
                        // The old entry is removed before the rebuilt one is added. The
                        // storedRemark variable still holds it, so its ViewedAt, confirmation
                        // flags, status update and resolve message can be carried over below.
                        await DatabaseFactory.CurrentDatabase().Remarks.Items.TryRemoveAsync(remarkId, false);

                        var startTime = ParseRemarkDateTime(remarkTag.Elements("startTime").First(), remarkId, RemarkDateTimeSource.StartTime);
                        var endTime = ParseRemarkDateTime(remarkTag.Elements("endTime").First(), remarkId, RemarkDateTimeSource.EndTime);

                        var categoryRestrictions = remarkTag.Descendants("restrictions").Descendants("categories").Descendants("category").ToArray()
                            .Select(category => new RemarkCategoryRestriction(Guid.NewGuid(), remarkId, category.Attribute("id").Value))
                            .ToList();

                        DateTime? viewedAt = null;

                        if (storedRemark != null)
                        {
                            // Preserved remarks have priority because their current viewed property value should not be lost if changed remark content was already added to persistent storage
                            viewedAt = storedRemark.ViewedAt;
                        }
                        else
                        {
                            // Without a stored remark, ViewedAt is taken from the first history
                            // entry for this id whose status update and resolve message, where
                            // present, share the entry's own ViewedAt value.
                            var remarkPreservedOriginalsCopy = DatabaseFactory.CurrentDatabase().Remarks.History.FirstOrDefault(historyItem => historyItem.Value.RemarkId == remarkId
                                                                                                                        && (historyItem.Value.StatusUpdate == null || historyItem.Value.StatusUpdate.ViewedAt.AreNullableDateTimeEqual(historyItem.Value.ViewedAt))
                                                                                                                        && (historyItem.Value.ResolveMessage == null || historyItem.Value.ResolveMessage.ViewedAt.AreNullableDateTimeEqual(historyItem.Value.ViewedAt)))
                                                                                                                    .Value;

                            if (remarkPreservedOriginalsCopy != null)
                            {
                                viewedAt = remarkPreservedOriginalsCopy.ViewedAt;
                            }
                        }

                        // A remark with no category restrictions counts as met. With restrictions,
                        // one subscribed category is enough. For example, if the tag lists
                        // categories A and B and only B is subscribed, the result is true. This
                        // flag only affects the confirmation state, not whether the remark is
                        // stored.
                        var isCategoryRestrictionMet = !categoryRestrictions.Any() || categoryRestrictions.Any(categoryRestriction => subscribedCategories.Contains(categoryRestriction.CategoryId));

                        var resolveMessage = ParseResolveMessage(remarkTag.Elements("resolveMessage").FirstOrDefault(), remarkId, storedRemark?.ResolveMessage);
                        var statusUpdate = ParseStatusUpdates(remarkTag.Elements("statusUpdate").FirstOrDefault(), remarkId, storedRemark?.StatusUpdate);

                        var requiredConfirmation = ConfirmationType.None;

                        // A changed remark keeps the confirmation flags chosen when it was first
                        // stored. Only a remark seen for the first time reads them from its
                        // confirmation tag.
                        if (storedRemark != null)
                        {
                            requiredConfirmation = storedRemark.RequiredConfirmation;
                        }
                        else
                        {
                            // The confirmation tag and all three of its attributes must be present
                            // for a new remark, because each Value is read without a null check.
                            var confirmationTag = remarkTag.Descendants("confirmation").First();

                            // bool.TryParse ignores case. A value that is not a boolean leaves its
                            // flag unset instead of failing, so affected="true" together with
                            // read="True" yields Affected|Read.
                            if (bool.TryParse(confirmationTag.Attribute("affected").Value, out var affectedConfirmationRequired) && affectedConfirmationRequired)
                            {
                                requiredConfirmation |= ConfirmationType.Affected;
                            }

                            if (bool.TryParse(confirmationTag.Attribute("displayed").Value, out var displayedConfirmationRequired) && displayedConfirmationRequired)
                            {
                                requiredConfirmation |= ConfirmationType.Displayed;
                            }

                            if (bool.TryParse(confirmationTag.Attribute("read").Value, out var readConfirmationRequired) && readConfirmationRequired)
                            {
                                requiredConfirmation |= ConfirmationType.Read;
                            }
                        }

                        var remark = new Remark(
                            remarkId,
                            registrationId,
                            viewedAt,
                            remarkLastUpdate,
                            startTime,
                            endTime,
                            statusUpdate,
                            resolveMessage,
                            requiredConfirmation
                        );

                        // Both sets are keyed by langid. A duplicate langid within either one
                        // makes ParseLocalization throw.
                        var reasonTranslations = ParseLocalization(remarkTag.Elements("reason").Elements("localization"));
                        var messageTranslations = ParseLocalization(remarkTag.Elements("message").Elements("localization"));

                        // One localization is built per reason language. The message must contain
                        // the same language, otherwise the indexer throws KeyNotFoundException.
                        // Message languages without a matching reason are dropped.
                        foreach (var reasonTranslation in reasonTranslations)
                        {
                            var localization = new RemarkLocalization(Guid.NewGuid(), remarkId, reasonTranslation.Key, reasonTranslation.Value, messageTranslations[reasonTranslation.Key]);
                            remark.Localizations.AddOrUpdate(localization.Id, localization);
                        }

                        foreach (var categoryRestriction in categoryRestrictions)
                        {
                            // The collection is keyed by category id, so a category listed twice
                            // ends up as a single restriction, the last one added.
                            remark.CategoryRestrictions.AddOrUpdate(categoryRestriction.CategoryId, categoryRestriction);
                        }

                        await DatabaseFactory.CurrentDatabase().Remarks.Items.AddOrUpdateAsync(remark.RemarkId, remark, false);

                        // This runs after the remark is added and creates or adjusts the
                        // confirmation records for the remark, its current status update and its
                        // resolve message.
                        await UpdateCountServiceInformation(registrationId, remarkId, requiredConfirmation, isCategoryRestrictionMet, remark.StatusUpdate?.Id, remark.ResolveMessage != null);

                        remarksUpdated = true;
                    }
                }
            }

            // These ids came from stored remarks of this registration that the file no longer
            // delivered or that failed the restrictions.
            foreach (var remarkId in remarksToDelete)
            {
                await DatabaseFactory.CurrentDatabase().Remarks.Items.TryRemoveAsync(remarkId, false);
            }

            // The file timestamp is recorded only after all remarks are processed. An exception
            // earlier in the loop leaves the old value, so the same file is parsed again next
            // time.
            DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].LastUpdate = lastUpdateValue;

            // Any deletion counts as an update, even when no remark in the file changed.
            return remarksUpdated || remarksToDelete.Any();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the time type, the value and the visible flag of a startTime or endTime tag.
        /// Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException for
        /// other text.
        /// </summary>
        private static RemarkDateTime ParseRemarkDateTime(XElement element, Guid sourceId, RemarkDateTimeSource sourceType)
        {
            var dateTimeLocalization = GetTimeLocalization(element.Attribute("type").Value);
            var dateTimeValue = GetDateTime(element.Value, dateTimeLocalization);
            var dateTimeVisible = Convert.ToBoolean(element.Attribute("visible").Value);

            return new RemarkDateTime(Guid.NewGuid(), sourceId, sourceType, dateTimeValue, dateTimeLocalization, dateTimeVisible);
        }

        /// <summary>
        /// Returns null when the remark has no resolveMessage tag, and no resolve confirmation is
        /// then created. ViewedAt comes from the stored resolve message first, otherwise from the
        /// first history entry of this remark that has one.
        /// </summary>
        private static ResolveMessage ParseResolveMessage(XElement resolveMessageTag, Guid remarkId, ResolveMessage storedResolveMessage)
        {
            if (resolveMessageTag == null)
            {
                return null;
            }

            DateTime? viewedAt = null;

            if (storedResolveMessage != null)
            {
                // Current viewed property value should not be lost if changed remark content was already added to perstistent storage
                viewedAt = storedResolveMessage.ViewedAt;
            }
            else
            {
                var originalHistoryResolveMessage = DatabaseFactory.CurrentDatabase().Remarks.History.FirstOrDefault(historyItem => historyItem.Value.RemarkId == remarkId && historyItem.Value.ResolveMessage != null).Value;

                if (originalHistoryResolveMessage != null)
                {
                    viewedAt = originalHistoryResolveMessage.ResolveMessage.ViewedAt;
                }
            }

            // displayDuration is a whole number of minutes, and int.Parse throws for any other
            // text.
            var displayDuration = int.Parse(resolveMessageTag.Attribute("displayDuration").Value);

            var resolveMessageId = Guid.NewGuid();

            var startTimeLocalization = GetTimeLocalization(resolveMessageTag.Element("startTime").Attribute("type").Value);
            // The start time is stored as not visible. Its owner id is the new resolve message id,
            // not the remark id.
            var startTimeValue = new RemarkDateTime(Guid.NewGuid(), resolveMessageId, RemarkDateTimeSource.ResolveMessageStartTime, GetDateTime(resolveMessageTag.Element("startTime").Value, startTimeLocalization), startTimeLocalization, false);
            // The end is derived rather than read. A start of 10:00 UTC with displayDuration 90
            // gives an end of 11:30 UTC, always stored in UTC and visible.
            var endTimeValue = new RemarkDateTime(Guid.NewGuid(), resolveMessageId, RemarkDateTimeSource.ResolveMessageEndTime, startTimeValue.UtcValue.AddMinutes(displayDuration), TimeLocalization.Utc, true);

            var resolveMessage = new ResolveMessage(resolveMessageId, remarkId, viewedAt, endTimeValue, startTimeValue);

            // A message element must exist, although it may hold no localization children. In that
            // case the resolve message keeps an empty localization set.
            var localizations = resolveMessageTag.Element("message").Elements("localization");

            if (localizations.Any())
            {
                var messageTranslations = ParseLocalization(localizations);

                foreach (var messageTranslation in messageTranslations)
                {
                    var localization = new ResolveMessageLocalization(Guid.NewGuid(), resolveMessageId, messageTranslation.Key, messageTranslation.Value);
                    resolveMessage.Localizations.AddOrUpdate(localization.Id, localization);
                }
            }

            return resolveMessage;
        }

        /// <summary>
        /// Returns null when the remark has no statusUpdate tag. The status update id comes from
        /// the file, unlike the generated ids elsewhere, so it can be matched against stored and
        /// history copies.
        /// </summary>
        private static StatusUpdate ParseStatusUpdates(XElement statusUpdateTag, Guid remarkId, StatusUpdate storedStatusUpdate)
        {
            if (statusUpdateTag == null)
            {
                return null;
            }

            var statusUpdateId = new Guid(statusUpdateTag.Attribute("id").Value);
            DateTime? viewedAt = null;

            // ViewedAt is kept only when the stored status update has the same id. A status update
            // with a new id therefore starts unviewed unless history holds a copy whose
            // OriginStatusUpdateId equals it.
            if (storedStatusUpdate != null && storedStatusUpdate.Id == statusUpdateId)
            {
                // Current viewed property value should not be lost if changed remark content was already added to perstistent storage
                viewedAt = storedStatusUpdate.ViewedAt;
            }
            else
            {
                var originalHistoryStatusUpdate = DatabaseFactory.CurrentDatabase().Remarks.History.FirstOrDefault(historyItem =>
                    historyItem.Value.RemarkId == remarkId && historyItem.Value.StatusUpdate != null && historyItem.Value.StatusUpdate.OriginStatusUpdateId == statusUpdateId).Value;

                if (originalHistoryStatusUpdate != null)
                {
                    viewedAt = originalHistoryStatusUpdate.StatusUpdate.ViewedAt;
                }
            }

            var statusUpdate = new StatusUpdate(statusUpdateId, remarkId, viewedAt);

            var messageTranslations =  ParseLocalization(statusUpdateTag.Elements("localization"));

            foreach (var messageTranslation in messageTranslations)
            {
                var localization = new StatusUpdateLocalization(Guid.NewGuid(), statusUpdateId, messageTranslation.Key, messageTranslation.Value);
                statusUpdate.Localizations.AddOrUpdate(localization.Id, localization);
            }

            return statusUpdate;
        }

        /// <summary>
        /// Decides whether the remark is meant for this registration at all. Only domains and
        /// registration codes are checked here. Category restrictions never exclude a remark and
        /// only feed isCategoryRestrictionMet.
        /// </summary>
        private static bool RemarkRestrictionsMet(Guid registrationId, XContainer remark)
        {
            var restrictions = remark.Descendants("restrictions").FirstOrDefault();

            if (restrictions == null)
            {
                return true;
            }

            var domains = restrictions.Descendants("domains").Elements("domain").ToArray();
            var codes = restrictions.Element("registrationOptions")?.Element("codes")?.Elements("code").ToArray();

            // A restrictions tag holding neither domains nor codes, for example only categories,
            // places no limit on who gets the remark.
            if (!domains.Any() && (codes == null || !codes.Any()))
            {
                return true;
            }

            var registrationMethod = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegistrationMethod;

            string email;

            // The registration method picks which list applies. A code registration facing a
            // remark that lists only domains fails, and an email or Intune registration facing
            // only codes fails too.
            if (registrationMethod == RegistrationMethod.Code)
            {
                var usedRegistrationCode = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations[registrationId].Code;

                // Each code value is decoded from Base64 under the given identifier and decrypted.
                // It is then compared with the code used at registration, ignoring case.
                return codes != null && codes.Any() && codes.Select(code => code.Attribute("value").Value.GetBytesFromBase64("94D1")).Select(SensitiveDataSecurity.GetDecryptedString).Any(code => String.Equals(usedRegistrationCode, code, StringComparison.InvariantCultureIgnoreCase));
            }
            else if (registrationMethod == RegistrationMethod.Intune)
            {
                email = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations[registrationId].EmailAddress;

                return domains.Any() && domains.Select(domain => domain.Attribute("name").Value.GetBytesFromBase64("A0E0")).Select(SensitiveDataSecurity.GetDecryptedString).Any(decryptedDomainName => email.EndsWith("@" + decryptedDomainName, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // Any method other than Code or Intune is treated as an email registration and
                // must have an entry in EmailRegistrations.
                email = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[registrationId].EmailAddress;

                return domains.Any() && domains.Select(domain => domain.Attribute("name").Value.GetBytesFromBase64("A0E0")).Select(SensitiveDataSecurity.GetDecryptedString).Any(decryptedDomainName => email.EndsWith("@" + decryptedDomainName, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        
        /// <summary>
        /// Applies one stylesheet per version step until VersionHistory.NextVersion returns null.
        /// Each step's output becomes the input of the next step, and the last output is returned.
        /// </summary>
        private static XDocument UpdateRemarksFile(XDocument currentRemarksFile, Version currentRemarksFileVersion)
        {
            if (currentRemarksFileVersion >= VersionHistory.Instance.GetLatestVersion())
            {
                return currentRemarksFile;
            }

            var transformationArguments = new XsltArgumentList();

            // The helper is registered under this namespace URI so the stylesheets can call its
            // methods as extension functions during every step.
            transformationArguments.AddExtensionObject("urn:priradex.bellatia.mobileclient.helper", new XmlTransformationHelper());

            for (var nextVersion = VersionHistory.Instance.NextVersion(currentRemarksFileVersion); nextVersion != null; nextVersion = VersionHistory.Instance.NextVersion(nextVersion))
            {
                // Each step writes into a new document, because the input document is still being
                // read while the transform writes.
                var xDocumentTarget = new XDocument();
                
                // The writer is disposed before the target document is used, which completes the
                // written content.
                using (var writer = xDocumentTarget.CreateWriter())
                {
                    var stylesheet = new XslCompiledTransform();

                    var assembly = typeof(RemarksParser).GetTypeInfo().Assembly;
                    
                    // The resource name combines the assembly name with major and minor only.
                    // Version 2.1 maps to "<assembly>.Remarks.Transformation.v2.1.xslt", and a
                    // build number does not change the stylesheet chosen.
                    var manifestName = $"{assembly.GetName().Name}.Remarks.Transformation.v{nextVersion.Major}.{nextVersion.Minor}.xslt";
                    var manifestResourceStream = assembly.GetManifestResourceStream(manifestName);

                    // Load and transform failures are logged with their codes and not rethrown.
                    // The loop then continues with whatever the writer produced for this step.
                    try
                    {
                        stylesheet.Load(XmlReader.Create(manifestResourceStream));
                    }
                    catch (Exception invalidXsltException)
                    {
                        CloudLogger.LogException(invalidXsltException, "56F9");
                    }

                    try
                    {
                        stylesheet.Transform(currentRemarksFile.CreateReader(), transformationArguments, writer);
                    }
                    catch (Exception exception)
                    {
                        CloudLogger.LogException(exception, "C500");
                    }
                }

                currentRemarksFile = xDocumentTarget;
            }

            return currentRemarksFile;
        }

        /// <summary>
        /// Parsing ignores case, so "utc" and "Utc" both match. A name not defined in
        /// TimeLocalization throws ArgumentException.
        /// </summary>
        private static TimeLocalization GetTimeLocalization(string value)
        {
            return (TimeLocalization) Enum.Parse(typeof(TimeLocalization), value, true);
        }

        /// <summary>
        /// Maps each langid to its text, with the line-break marker replaced by
        /// Environment.NewLine. ToDictionary throws ArgumentException when two tags share a langid.
        /// </summary>
        private static Dictionary<string, string> ParseLocalization(IEnumerable<XElement> localizationTags)
        {
            var localizations = localizationTags.ToDictionary(localizationTag => localizationTag.Attribute("langid").Value,
                localizationTag => localizationTag.Value.Replace(_lineBreakIndicator, Environment.NewLine));

            return localizations;
        }

        /// <summary>
        /// DateTime.Parse uses the current culture. Without the Utc flag the value is treated as
        /// device-local time and converted, so 14:00 on a device at UTC+2 becomes 12:00 UTC. With
        /// the flag, only the kind is set and the clock value stays unchanged.
        /// </summary>
        private static DateTime GetDateTime(string dateTimeString, TimeLocalization timeLocalization)
        {
            var parsedDateTime = DateTime.Parse(dateTimeString);

            return !timeLocalization.HasFlag(TimeLocalization.Utc) ? parsedDateTime.ToUniversalTime() : DateTime.SpecifyKind(parsedDateTime, DateTimeKind.Utc);
        }

        /// <summary>
        /// Handles three fragment kinds with the same rules: the remark itself, the status update
        /// matched by its id, and the resolve message matched by a null FragmentId. A new record
        /// becomes Disabled for no required confirmation, Pending/Affected when Affected is
        /// required and a category matches, and Enabled otherwise.
        /// </summary>
        private static async Task UpdateCountServiceInformation(Guid registrationId, Guid remarkId, ConfirmationType requiredConfirmation, bool isCategoryRestrictionMet, Guid? statusUpdateId, bool hasResolveMessage)
        {
            var existingConfirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation => confirmation.Value.RemarkId == remarkId && confirmation.Value.FragmentType == RemarkFragmentType.Remark);

            // FirstOrDefault over the key-value pairs returns a default pair when nothing matches,
            // so a null Value means no record exists yet.
            if (existingConfirmation.Value == null)
            {
                var remarkConfirmationState = ConfirmationState.Disabled;
                var remarkConfirmationType = ConfirmationType.None;

                if (requiredConfirmation == ConfirmationType.None)
                {
                    remarkConfirmationState = ConfirmationState.Disabled;
                    remarkConfirmationType = ConfirmationType.None;
                }
                else if (requiredConfirmation.HasFlag(ConfirmationType.Affected) && isCategoryRestrictionMet)
                {
                    remarkConfirmationState = ConfirmationState.Pending;
                    remarkConfirmationType = ConfirmationType.Affected;
                }
                else
                {
                    remarkConfirmationState = ConfirmationState.Enabled;
                    remarkConfirmationType = ConfirmationType.None;
                }

                // AffectedTimestamp is set whenever a category matches, even for a Disabled
                // record. For example, Displayed|Read with a subscribed category gives Enabled,
                // type None, with the timestamp set.
                var remarkConfirmation = new RemarkConfirmation(Guid.NewGuid(), registrationId, remarkId, RemarkFragmentType.Remark, null, remarkConfirmationState, remarkConfirmationType, isCategoryRestrictionMet ? (DateTime?) DateTime.UtcNow : null, null, null);

                await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(remarkConfirmation.Id, remarkConfirmation, false);
            }
            else if (isCategoryRestrictionMet && requiredConfirmation.HasFlag(ConfirmationType.Affected) && existingConfirmation.Value.State == ConfirmationState.Enabled)
            {
                existingConfirmation.Value.State = ConfirmationState.Pending;
                existingConfirmation.Value.Type = ConfirmationType.Affected;
                existingConfirmation.Value.AffectedTimestamp = DateTime.UtcNow;
            }
            else if (requiredConfirmation == ConfirmationType.None && existingConfirmation.Value.State != ConfirmationState.Disabled)
            {
                existingConfirmation.Value.State = ConfirmationState.Disabled;
                existingConfirmation.Value.Type = ConfirmationType.None;
            }

            // A status update confirmation is tied to one status update id, so a new id gets its
            // own record while the record for the old id remains.
            if (statusUpdateId != null)
            {
                var existingStatusUpdateConfirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation => confirmation.Value.RemarkId == remarkId && confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate && confirmation.Value.FragmentId == statusUpdateId);

                if (existingStatusUpdateConfirmation.Value == null)
                {
                    var statusUpdateConfirmationState = ConfirmationState.Disabled;
                    var statusUpdateConfirmationType = ConfirmationType.None;

                    if (requiredConfirmation == ConfirmationType.None)
                    {
                        statusUpdateConfirmationState = ConfirmationState.Disabled;
                        statusUpdateConfirmationType = ConfirmationType.None;
                    }
                    else if (requiredConfirmation.HasFlag(ConfirmationType.Affected) && isCategoryRestrictionMet)
                    {
                        statusUpdateConfirmationState = ConfirmationState.Pending;
                        statusUpdateConfirmationType = ConfirmationType.Affected;
                    }
                    else
                    {
                        statusUpdateConfirmationState = ConfirmationState.Enabled;
                        statusUpdateConfirmationType = ConfirmationType.None;
                    }

                    var confirmation = new RemarkConfirmation(Guid.NewGuid(), registrationId, remarkId, RemarkFragmentType.StatusUpdate, statusUpdateId, statusUpdateConfirmationState, statusUpdateConfirmationType, isCategoryRestrictionMet ? (DateTime?) DateTime.UtcNow : null, null, null);

                    await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(confirmation.Id, confirmation, false);
                }
                else if (isCategoryRestrictionMet && requiredConfirmation.HasFlag(ConfirmationType.Affected) && existingStatusUpdateConfirmation.Value.State == ConfirmationState.Enabled)
                {
                    existingStatusUpdateConfirmation.Value.State = ConfirmationState.Pending;
                    existingStatusUpdateConfirmation.Value.Type = ConfirmationType.Affected;
                    existingStatusUpdateConfirmation.Value.AffectedTimestamp = DateTime.UtcNow;
                }
                else if (requiredConfirmation == ConfirmationType.None && existingStatusUpdateConfirmation.Value.State != ConfirmationState.Disabled)
                {
                    existingStatusUpdateConfirmation.Value.State = ConfirmationState.Disabled;
                    existingStatusUpdateConfirmation.Value.Type = ConfirmationType.None;
                }
            }

            // Only one resolve confirmation exists per remark, because it is found by a null
            // FragmentId rather than by the resolve message id, which is regenerated on every
            // parse.
            if (hasResolveMessage)
            {
                var existingResolveMessageConfirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation => confirmation.Value.RemarkId == remarkId && confirmation.Value.FragmentType == RemarkFragmentType.Resolve && confirmation.Value.FragmentId == null);

                if (existingResolveMessageConfirmation.Value == null)
                {
                    var resolveMessageConfirmationState = ConfirmationState.Disabled;
                    var resolveMessageConfirmationType = ConfirmationType.None;

                    if (requiredConfirmation == ConfirmationType.None)
                    {
                        resolveMessageConfirmationState = ConfirmationState.Disabled;
                        resolveMessageConfirmationType = ConfirmationType.None;
                    }
                    else if (requiredConfirmation.HasFlag(ConfirmationType.Affected) && isCategoryRestrictionMet)
                    {
                        resolveMessageConfirmationState = ConfirmationState.Pending;
                        resolveMessageConfirmationType = ConfirmationType.Affected;
                    }
                    else
                    {
                        resolveMessageConfirmationState = ConfirmationState.Enabled;
                        resolveMessageConfirmationType = ConfirmationType.None;
                    }

                    var confirmation = new RemarkConfirmation(Guid.NewGuid(), registrationId, remarkId, RemarkFragmentType.Resolve, null, resolveMessageConfirmationState, resolveMessageConfirmationType, isCategoryRestrictionMet ? (DateTime?) DateTime.UtcNow : null, null, null);

                    await DatabaseFactory.CurrentDatabase().Remarks.Confirmations.AddOrUpdateAsync(confirmation.Id, confirmation, false);
                }
                else if (isCategoryRestrictionMet && requiredConfirmation.HasFlag(ConfirmationType.Affected) && existingResolveMessageConfirmation.Value.State == ConfirmationState.Enabled)
                {
                    existingResolveMessageConfirmation.Value.State = ConfirmationState.Pending;
                    existingResolveMessageConfirmation.Value.Type = ConfirmationType.Affected;
                    existingResolveMessageConfirmation.Value.AffectedTimestamp = DateTime.UtcNow;
                }
                else if (requiredConfirmation == ConfirmationType.None && existingResolveMessageConfirmation.Value.State != ConfirmationState.Disabled)
                {
                    existingResolveMessageConfirmation.Value.State = ConfirmationState.Disabled;
                    existingResolveMessageConfirmation.Value.Type = ConfirmationType.None;
                }
            }
        }

        #endregion
    }
}
