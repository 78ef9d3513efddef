/*
 * Downloads the remarks file for each registration, checks it, and parses it. It also records the
 * outcome in the shared RemarkState and database and tells listeners through two static events.
 * The public LoadRemarks overloads all funnel into one private loader, which runs
 * LoadRemarksForRemarkGroup concurrently for every registration id and folds the per-group results
 * into state flags, user prompts and events. Per group, the order is: check the registration, send
 * a HEAD request for Last-Modified, GET the file only if it changed, verify its signature, decrypt
 * it when needed, check its version and hand the XML to RemarksParser. FilterRemarks is a separate
 * helper that narrows view models by a selected category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRIRADEX.bellatia.MobileClient.Categories;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark;
using PRIRADEX.bellatia.MobileClient.Models.XmlFileVersion;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.RemarksFilter;
using PRIRADEX.bellatia.MobileClient.RemarksList;
using PRIRADEX.bellatia.MobileClient.Security;
using PRIRADEX.bellatia.MobileClient.Services;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    public static class RemarksManager
    {
        /// <summary>
        /// Used by the parameterless overload, so a failed HEAD request does not trigger a
        /// server-side re-verification of the registration.
        /// </summary>
        private const bool RefreshRegistrationOnHttpErrorDefaultValue = false;
        private const bool RefreshCategorizationsDefaultValue = true;
        
        /// <summary>
        /// Raised with a null sender only when at least one group reports changed remarks after
        /// parsing.
        /// </summary>
        public static event EventHandler RemarksListChanged;
        /// <summary>
        /// Raised at the end of every load that gets past the in-progress guard, including the
        /// early offline exit.
        /// </summary>
        public static event EventHandler RemarksLoadingFinished;

        /// <summary>
        /// Loads every registration id currently stored in RemarkGroups, using the two default
        /// flags.
        /// </summary>
        public static async Task LoadRemarks()
        {
            await LoadRemarks(DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Select(item => item.Value.RegistrationId),
                    RefreshRegistrationOnHttpErrorDefaultValue, RefreshCategorizationsDefaultValue);
        }

        public static async Task LoadRemarks(bool refreshRegistrationOnHttpError, bool refreshCategorizations)
        {
            await LoadRemarks(DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Select(item => item.Value.RegistrationId),
                              refreshRegistrationOnHttpError, refreshCategorizations);
        }
        
        /// <summary>
        /// Wraps a single registration id in an array so it goes through the same aggregation path
        /// as a full reload.
        /// </summary>
        public static async Task LoadRemarks(Guid registrationId, bool refreshRegistrationOnHttpError, bool refreshCategorizations)
        {
            await LoadRemarks(new[] { registrationId }, refreshRegistrationOnHttpError, refreshCategorizations);
        }

        /// <summary>
        /// The IsRemarksFileLoading flag drops overlapping calls instead of queuing them. Both exit
        /// paths inside the task clear it, so a later call can run again.
        /// </summary>
        private static async Task LoadRemarks(IEnumerable<Guid> registrationIds, bool refreshRegistrationOnHttpError, bool refreshCategorizations)
        {
            if (RemarkState.Instance.IsRemarksFileLoading)
            {
                return;
            }
            RemarkState.Instance.IsRemarksFileLoading = true;
            // The work runs on the thread pool. Awaiting it means callers resume only after
            // notifications and the reading confirmation have also completed.
            await Task.Run(async () =>
            {
                if (ApplicationState.Instance.IsOffline)
                {
                    RemarkState.Instance.IsRemarksFileLoading = false;
                    RaiseRemarksLoadingFinished();
                    return;
                }
                RemarkState.Instance.AreNewInformationAvailable = false;
                // Results flagged IsRegistrationRemoved are dropped here, so deleted registrations
                // affect none of the flags, prompts or events below.
                var loadingResults = (await Task.WhenAll(registrationIds.Select(registrationId => LoadRemarksForRemarkGroup(registrationId, refreshCategorizations, refreshRegistrationOnHttpError)))).Where(result => !result.IsRegistrationRemoved).ToList();
                // Set only for a valid registration whose file is missing and has never loaded
                // before. A file that loaded once and now returns 404 does not raise it.
                RemarkState.Instance.IsRemarksFileNotFound = loadingResults.Where(result => result.IsRegistrationValid).Any(result => !result.IsRemarksFileFound && !result.IsRemarksFileSuccessfullyLoadedAtLeastOnce);
                // All over an empty sequence is true, so when no valid file found on the server
                // changed, the file is reported as compatible.
                RemarkState.Instance.IsRemarksFileCompatible = loadingResults.Where(result => result.IsRegistrationValid && result.IsRemarksFileFound && result.IsRemarksFileChanged).All(result => result.IsRemarksFileCompatible);
                // Includes results that returned early because the cached and server checks both
                // failed. They are reported together in one message.
                var registrationsRemoved = loadingResults.Where(result => !result.IsRegistrationValid);
                if (registrationsRemoved.Any())
                {
                    RegistrationManager.ShowRegistrationInvalidInfo(registrationsRemoved.Select(registration => registration.RegistrationId).ToList(), Resources.RegistrationsRemoved);
                }
                // Only a version newer than the supported maximum prompts an app update. An older
                // incompatible file does not.
                if (loadingResults.Any(result => result.IsRemarksFileVersionGreaterThanMaxCompatibleDataVersion))
                {
                    Helper.ShowUpdateInfo();
                }
                // Recomputed from the database after parsing, so it reflects remarks added or
                // changed by this load.
                var hasUnreadMessages = HasUnreadMessages();
                RemarkState.Instance.HasUnreadMessages = hasUnreadMessages;
                if (loadingResults.Any(result => result.HasChangedRemarks))
                {
                    RaiseRemarksListChanged();
                }
                // Loading is marked finished before notifications are rescheduled. Listeners may
                // therefore react while those two calls are still running.
                RemarkState.Instance.IsRemarksFileLoading = false;
                RaiseRemarksLoadingFinished();
                await LocalNotificationsManager.ManageScheduledNotifications(DatabaseFactory.CurrentDatabase().Remarks.Items.Values.ToList());
                await CountService.SendReadingConfirmation();
            });
        }

        /// <summary>
        /// retryOnError permits exactly one retry after a KeyNotFoundException; the recursive call
        /// passes false.
        /// </summary>
        private static async Task<LoadingRemarksResult> LoadRemarksForRemarkGroup(Guid registrationId, bool refreshCategorizations, bool refreshRegistrationOnHttpError, bool retryOnError = true)
        {
            // Every flag starts false, so each early return reports an unfound, unchanged,
            // incompatible file for this group.
            var result = new LoadingRemarksResult { IsRemarksFileChanged = false, IsRegistrationValid = false, IsRemarksFileFound = false, IsRemarksFileCompatible = false, IsRemarksFileVersionGreaterThanMaxCompatibleDataVersion = false, RegistrationId = registrationId, IsRegistrationRemoved = false};
            try
            {
                // When this check fails the result keeps IsRegistrationValid false, and the caller
                // reports the registration as removed.
                if (!await IsRegistrationValid(registrationId))
                {
                    return result;
                }
                result.IsRegistrationValid = true;
                if (refreshCategorizations)
                {
                    // The categories are refreshed before the file is fetched.
                    await CategorizationManager.LoadCategories(registrationId, false);
                }
                // The indexer throws KeyNotFoundException when the registration has no
                // RemarksFiles entry. That exception is handled by the first catch below.
                var remarksFilePath = DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].FilePath;
                var remarksFileDetails = await GetRemarksFileLastModified(registrationId, remarksFilePath, refreshRegistrationOnHttpError);
                // Read before the flag is set further down, so it reflects earlier loads only.
                result.IsRemarksFileSuccessfullyLoadedAtLeastOnce = DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags.HasFlag(RemarksFileFlags.IsLoadedSuccessfullyAtLeastOnce);
                result.IsRemarksFileFound = remarksFileDetails.IsRemarksFileFound;
                // Overwritten because the HEAD step may have re-verified the registration with the
                // server and found it invalid.
                result.IsRegistrationValid = remarksFileDetails.IsRegistrationValid;
                if (!remarksFileDetails.IsRegistrationValid)
                {
                    return result;
                }
                // IsNotFound is kept in step with the latest HEAD result, clearing or setting it.
                if (remarksFileDetails.IsRemarksFileFound)
                {
                    DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags &= ~RemarksFileFlags.IsNotFound;
                }
                else
                {
                    DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags |= RemarksFileFlags.IsNotFound;
                }
                var remarksFileLastModified = DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].LastModified;
                var lastModifiedUtcDateTime = remarksFileDetails.LastModified?.UtcDateTime;
                // Example: stored 10:00 and server 10:00 means unchanged. A missing header gives
                // null, which differs from the stored value, so the file counts as changed. A
                // stored DateTime.MinValue always counts as changed.
                var isRemarksFileChanged = (lastModifiedUtcDateTime != remarksFileLastModified || remarksFileLastModified == DateTime.MinValue);
                result.IsRemarksFileChanged = isRemarksFileChanged;
                // An unchanged or missing file skips the download entirely.
                if (!remarksFileDetails.IsRemarksFileFound || !isRemarksFileChanged)
                {
                    return result;
                }
                // Set before download and validation, so a later failure in this run still counts
                // as loaded once.
                DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags |= RemarksFileFlags.IsLoadedSuccessfullyAtLeastOnce;
                var remarksFile = await GetRemarksFile(remarksFilePath);
                if (string.IsNullOrWhiteSpace(remarksFile))
                {
                    return result;
                }
                // The group id from RemarkGroups, not the registration id, is passed on as key
                // material for decryption.
                var trustworthyRemarksFile = GetTrustworthyRemarksFile(DatabaseFactory.CurrentDatabase().RemarkGroups.Items[registrationId].Id, remarksFile);
                if (trustworthyRemarksFile?.Root == null)
                {
                    return result;
                }
                // The version is read from the document root, which may be the decrypted document.
                var versionAttribute = trustworthyRemarksFile.Root.Attribute("version");
                if (versionAttribute == null)
                {
                    CloudLogger.LogException(new SecurityException("Version is missing"), "31FA");
                    return result;
                }
                if (!Version.TryParse(versionAttribute.Value, out var version))
                {
                    CloudLogger.LogException(new SecurityException("Invalid version"), "8B40");
                    return result;
                }
                if (!RemarksFileCompatibility.IsCompatible(version))
                {
                    CloudLogger.LogException(new SecurityException("Version is incompatible"), "37CC");
                    DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags |= RemarksFileFlags.IsIncompatible;
                    // Telling too new from too old decides whether the caller shows the update
                    // prompt.
                    result.IsRemarksFileVersionGreaterThanMaxCompatibleDataVersion = new XmlFileVersion(version).CompareTo(new XmlFileVersion(Constants.MaxCompatibleDataVersion)) == VersionComparison.GreaterThan;
                    return result;
                }
                result.IsRemarksFileCompatible = true;
                DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Version = version;
                // The parser reports whether any remark actually changed; that drives
                // RemarksListChanged.
                result.HasChangedRemarks = await RemarksParser.ParseRemarksFile(registrationId, trustworthyRemarksFile);
                // Stored only after a successful parse, so a failure at any earlier step leaves
                // the old timestamp and the next load tries again. A null header is stored as
                // MinValue, which forces a reload every time.
                DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].LastModified = lastModifiedUtcDateTime ?? DateTime.MinValue;
            }
            catch (KeyNotFoundException)
            {
                // Retries once while the registration still exists and is not marked Removed.
                // Otherwise the result is flagged removed so the aggregation ignores it.
                if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(registrationId, out var remarkGroupRegistration) && remarkGroupRegistration.RegistrationStatus != Registration.Enums.RegistrationStatus.Removed && retryOnError)
                {
                    return await LoadRemarksForRemarkGroup(registrationId, refreshCategorizations, refreshRegistrationOnHttpError, retryOnError: false);
                }
                result.IsRegistrationRemoved = true;
            }
            catch (Exception e)
            {
                // Any other failure is logged and the result is returned with whatever flags were
                // already set.
                CloudLogger.LogException(e, "24DD");
            }
            return result;
        }

        public static bool HasUnreadMessages()
        {
            return DatabaseFactory.CurrentDatabase().Remarks.GetUnreadRemarks().Any();
        }
        
        /// <summary>
        /// Returns the same list instance when no filter is active or no categorization is
        /// selected. Otherwise it returns the list built by orderFunc.
        /// </summary>
        public static IList<T> FilterRemarks<T>(IList<T> remarks, SelectedFilters filter, Func<IEnumerable<T>, List<T>> orderFunc) where T : RemarkBaseViewModel
        {
            if (filter == null || !filter.IsFilterActive)
            {
                return remarks;
            }
            if (orderFunc == null)
            {
                // The default keeps the input order.
                orderFunc = arg => arg.ToList();
            }
            if (filter.CategorizationLocalization != null)
            {
                // The special uncategorized id selects remarks that have no category restrictions
                // at all.
                if (filter.CategorizationLocalization.Id == GlobalVariables.RemarksFilterUncategorizedId)
                {
                    var uncategorized = remarks.Where(remark => !remark.CategoryRestrictions.Any());
                    return orderFunc.Invoke(uncategorized);
                }
                var filteredRemarks = remarks.Where(remark => remark.CategoryRestrictions.Contains(filter.CategorizationLocalization?.Id));
                return orderFunc.Invoke(filteredRemarks);
            }
            return remarks;
        }

        /// <summary>
        /// A cached validity window avoids a server call. Once ExpiredValidityTimepoint has passed,
        /// the server decides.
        /// </summary>
        private static async Task<bool> IsRegistrationValid(Guid registrationId)
        {
            if (DateTime.UtcNow < DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].ExpiredValidityTimepoint)
            {
                return true;
            }
            return await MobileService.VerifyRegistration(registrationId);
        }

        /// <summary>
        /// Sends a HEAD request to get Last-Modified without downloading the body. The model starts
        /// as a valid registration and a found file.
        /// </summary>
        private static async Task<RemarksFileDetailsModel> GetRemarksFileLastModified(Guid registrationId, string path, bool refreshRegistrationOnHttpError)
        {
            var resultModel = new RemarksFileDetailsModel{IsRegistrationValid = true};
            using (var client = HttpClientFactory.HttpClient().AddUserAgent().AddNoCachingHeader())
            {
                var req = new HttpRequestMessage(HttpMethod.Head, path);
                // A placeholder so resp is not null if SendAsync throws. A new response has status
                // OK, which is why the found flag is also checked below.
                var resp = new HttpResponseMessage();
                resultModel.IsRemarksFileFound = true;
                try
                {
                    resp = await client.SendAsync(req, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    resultModel.IsRemarksFileFound = false;
                    CloudLogger.LogException(ex, "5463");
                }
                if (!resp.IsSuccessStatusCode || !resultModel.IsRemarksFileFound)
                {
                    resultModel.IsRemarksFileFound = false;
                    if (!refreshRegistrationOnHttpError)
                    {
                        return resultModel;
                    }
                    // Only reached when the caller asked for it. An invalid registration returns
                    // at once with IsRegistrationValid false.
                    resultModel.IsRegistrationValid = await MobileService.VerifyRegistration(registrationId);
                    if (!resultModel.IsRegistrationValid)
                    {
                        return resultModel;
                    }
                    // Retries once, with the path re-read from the database and refreshing
                    // disabled, which bounds the recursion to one extra request.
                    return await GetRemarksFileLastModified(registrationId, DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].FilePath, refreshRegistrationOnHttpError: false);
                }
                // May be null when the server sends no Last-Modified header. The caller then
                // treats the file as changed.
                resultModel.LastModified = resp.Content.Headers.LastModified;
            }
            return resultModel;
        }

        /// <summary>
        /// Returns an empty string on an exception or a non-success status. The caller treats blank
        /// content as a failed download.
        /// </summary>
        private static async Task<string> GetRemarksFile(string path)
        {
            using (var client = HttpClientFactory.HttpClient().AddUserAgent().AddNoCachingHeader())
            {
                HttpResponseMessage resp;
                try
                {
                    resp = await client.GetAsync(path);
                }
                catch (Exception e)
                {
                    CloudLogger.LogException(e, "EF73");
                    return string.Empty;
                }
                if (resp.IsSuccessStatusCode)
                {
                    return await resp.Content.ReadAsStringAsync();
                }
            }
            return string.Empty;
        }

        private static XDocument GetTrustworthyRemarksFile(Guid remarkGroupId, string remarksFileContent)
        {
            // Requires a sec attribute followed by exactly one space and a checksum attribute.
            // Without that pair the file is rejected.
            var match = Regex.Match(remarksFileContent ?? string.Empty, @"sec=\""(?<sec>.+?)\"" checksum=\""(?<checksum>.+?)\""");
            string iv, checksum;
            if (match.Success)
            {
                iv = match.Groups["sec"].Value;
                checksum = match.Groups["checksum"].Value;
            }
            else
            {
                CloudLogger.LogException(new SecurityException("Unexpected Data"), "9F29");
                return null;
            }
            // The sec value is base64 and is used both for signature checking and as the IV for
            // decryption.
            var ivForDecryption = Helper.GetBytesFromBase64(iv, "0E6E");
            if (ivForDecryption == null)
            {
                return null;
            }
            // The signature covers the raw text with the first checksum attribute removed. For
            // example, <r sec="A" checksum="B"> is checked as <r sec="A">.
            if (!CheckRemarkFileSignature(remarksFileContent.ReplaceOnce(" checksum=\"" + checksum + "\"", ""), checksum, ivForDecryption))
            {
                CloudLogger.LogException(new SecurityException("Invalid Signature"), "F73A");
                return null;
            }

            XDocument doc;

            if (remarksFileContent == null)
            {
                return null;
            }
            try
            {
                doc = XDocument.Parse(remarksFileContent);
            }
            catch (Exception e)
            {
                CloudLogger.LogException(e, "6325");
                return null;
            }
            if (doc.Root == null)
            {
                return null;
            }
            // A root with child elements is plain XML. Otherwise the root's text is base64
            // ciphertext that still needs decrypting.
            return doc.Root.HasElements ? doc : DecryptRemarksFileContent(remarkGroupId, doc, ivForDecryption);
        }

        private static XDocument DecryptRemarksFileContent(Guid remarkGroupId, XDocument doc, byte[] iv)
        {
            if (doc?.Root == null)
            {
                return null;
            }
            // The ciphertext is the whole text content of the root element.
            var encryptedContent = Helper.GetBytesFromBase64(doc.Root.Value, "2304");
            if (encryptedContent == null)
            {
                return null;
            }
            var remarkFileVersion = doc.Root.Attribute("version")?.Value ?? string.Empty;
            string xmlContent;
            if (Version.TryParse(remarkFileVersion, out var version))
            {
                xmlContent = version.CompareTo(new Version(1, 5, 0, 5)) >= 0
                    ? XmlSecurity.GetDecryptedString(encryptedContent, remarkGroupId.ToString(), iv)
                    : XmlSecurity.GetDecryptedString(encryptedContent, iv);
            }
            else
            {
                // With an unreadable version the keyed variant is tried first, and the IV-only
                // variant is used if it yields blank text.
                xmlContent = XmlSecurity.GetDecryptedString(encryptedContent, remarkGroupId.ToString(), iv);
                if (string.IsNullOrWhiteSpace(xmlContent))
                {
                    xmlContent = XmlSecurity.GetDecryptedString(encryptedContent, iv);
                }
            }
            // Blank or malformed decrypted text makes Parse throw. That is logged and turned into
            // null.
            try
            {
                return XDocument.Parse(xmlContent);
            }
            catch (Exception e)
            {
                CloudLogger.LogException(e, "8768");
                return null;
            }
        }

        private static bool CheckRemarkFileSignature(string remarksFileContent, string checksum, byte[] iv)
        {
            // An undecodable checksum fails verification without logging here beyond what the
            // helper records.
            var signatureBytes = Helper.GetBytesFromBase64(checksum, "3E24");
            if (signatureBytes == null)
            {
                return false;
            }
            // The text is hashed as UTF-16 little-endian bytes, so the signature only matches if
            // the signer encoded it the same way.
            var data = Encoding.Unicode.GetBytes(remarksFileContent);
            return XmlSecurity.IsSignatureValid(signatureBytes, data, iv);
        }

        private static void RaiseRemarksListChanged()
        {
            RemarksListChanged?.Invoke(null, EventArgs.Empty);
        }
        
        private static void RaiseRemarksLoadingFinished()
        {
            RemarksLoadingFinished?.Invoke(null, EventArgs.Empty);
        }
    }
}
