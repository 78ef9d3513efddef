/*
 * Sends pending remark reading confirmations to count service endpoints and marks the ones that
 * were delivered as confirmed in the local database. GetStatusPerCountServiceUrl walks the stored
 * confirmations. It resolves each registration's endpoint URL and hashed customer id once through
 * GetRegistrationInformation, then groups pending entries by URL. SendReadingConfirmation PUTs
 * every group in parallel through SubmitReadingConfirmation, which reports success per URL instead
 * of throwing. Only confirmations in groups that succeeded are flipped to Confirmed, and nothing
 * is sent while the application is offline.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Security;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Services
{
    public static class CountService
    {
        /// <summary>
        /// Appended to each count service URL after its trailing slashes are trimmed, so the base
        /// and the suffix always meet at exactly one slash.
        /// </summary>
        public static string ReadingConfirmationSuffix = "/v2/remarks/confirmations";

        public static async Task SendReadingConfirmation()
        {
            if (ApplicationState.Instance.IsOffline)
            {
                return;
            }

            var remarkStatusPerCountServiceUrl = GetStatusPerCountServiceUrl();

            // Groups can be empty because a list is created for every registration with a URL
            // before entries are filtered by state, so this checks for any non-empty group rather
            // than for any key.
            if (!remarkStatusPerCountServiceUrl.Any(remarkStatus => remarkStatus.Value.Any()))
            {
                return;
            }

            // One request per URL runs concurrently, and the results are matched back by URL
            // rather than by position.
            var allResults = await Task.WhenAll(remarkStatusPerCountServiceUrl.Select(remarkStatus => SubmitReadingConfirmation(remarkStatus.Key, remarkStatus.Value)));

            // Keeps only the statuses whose group was sent successfully; if no result matched a
            // URL, FirstOrDefault would return the default struct, whose IsSuccessful is false.
            var allStati = from status in remarkStatusPerCountServiceUrl
                           where allResults.FirstOrDefault(result => result.CountServiceUrl == status.Key).IsSuccessful
                           from states in status.Value
                           select states;

            foreach (var status in allStati)
            {
                // Matches stored confirmations by the Id the status was built from, so each sent
                // entry maps back to its own record.
                foreach (var confirmation in DatabaseFactory
                                                .CurrentDatabase
                                                .Invoke()
                                                .Remarks
                                                .Confirmations
                                                .Where(information => information.Key == status.Id))
                {
                    // The stored Type is what was sent as State, so an entry is confirmed only if
                    // its fragment type and confirmation type still equal what was submitted.
                    if (status.FragmentType == confirmation.Value.FragmentType && 
                        status.Status == confirmation.Value.Type)
                    {
                        confirmation.Value.State = ConfirmationState.Confirmed;
                    }
                }
            }
        }

        /// <summary>
        /// Endpoint URL and hashed customer id for one registration, cached per registration id
        /// during a single grouping pass.
        /// </summary>
        private struct RegistrationInformation
        {
            public string CountServiceUrl { get; set; }
            public string HashedCustomerId { get; set; }
        }

        /// <summary>
        /// Outcome of one PUT, keyed by the URL it was sent to.
        /// </summary>
        private struct CountServiceResult
        {
            public string CountServiceUrl { get; set; }
            public bool IsSuccessful { get; set; }
        }

        /// <summary>
        /// Serializes a group as a JSON array and PUTs it, turning exceptions into a failed result
        /// so one bad endpoint cannot fault the whole Task.WhenAll.
        /// </summary>
        private static async Task<CountServiceResult> SubmitReadingConfirmation(string countServiceUrl, IEnumerable<RemarkCountStatus> remarkCountStatus)
        {
            using (var client = HttpClientFactory.HttpClient().AddUserAgent())
            {
                var content = new StringContent(JsonConvert.SerializeObject(new JArray(remarkCountStatus
                                                                                        .Select(confirmation =>
                                                                                        {
                                                                                            // A null Timestamp is serialized as JSON null, and
                                                                                            // State carries the enum name of the confirmation
                                                                                            // type.
                                                                                            var remarkConfirmation = new JObject(new JProperty("RecipientId", confirmation.RecipientId),
                                                                                                                                 new JProperty("RemarkId", confirmation.RemarkId),
                                                                                                                                 new JProperty("Timestamp", confirmation.Timestamp?.ToString("yyyy-MM-ddTHH:mm:ss")),
                                                                                                                                 new JProperty("State", confirmation.Status.ToString()),
                                                                                                                                 new JProperty("CustomerId", confirmation.CustomerId));

                                                                                            // Only confirmations for a fragment carry the nested
                                                                                            // Fragment object; whole-remark confirmations omit
                                                                                            // it.
                                                                                            if (confirmation.FragmentType != RemarkFragmentType.Remark)
                                                                                            {
                                                                                                remarkConfirmation.Add(new JProperty("Fragment", new JObject(new JProperty("Id", confirmation.FragmentId),
                                                                                                                                                             new JProperty("Type", confirmation.FragmentType.ToString()))));
                                                                                            }

                                                                                            return remarkConfirmation;
                                                                                        }))), System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response;

                try
                {
                    response = await client.PutAsync(countServiceUrl.TrimEnd('/') + ReadingConfirmationSuffix, content);
                }
                catch (Exception)
                {
                    return new CountServiceResult
                    {
                        CountServiceUrl = countServiceUrl,
                        IsSuccessful = false
                    };
                }

                // Non-2xx responses also count as failure.
                return new CountServiceResult
                {
                    CountServiceUrl = countServiceUrl,
                    IsSuccessful = response.IsSuccessStatusCode
                };
            }
        }

        /// <summary>
        /// Builds the URL-to-statuses map from the stored confirmations, resolving registration
        /// data once per registration id.
        /// </summary>
        private static Dictionary<string, List<RemarkCountStatus>> GetStatusPerCountServiceUrl()
        {
            var remarkStatusPerCountServiceUrl = new Dictionary<string, List<RemarkCountStatus>>();
            var registrationInformationPerId = new Dictionary<Guid, RegistrationInformation>();
            var database = DatabaseFactory.CurrentDatabase.Invoke();

            // Iterates over a snapshot list rather than the live collection.
            foreach (var information in database.Remarks.Confirmations.ToList())
            {
                // Disabled entries are skipped before the registration lookup, so they never
                // create a group.
                if (information.Value.State == ConfirmationState.Disabled)
                {
                    continue;
                }

                // A registration without a URL is never cached, so it is looked up again for each
                // of its confirmations and skipped each time.
                if (!registrationInformationPerId.ContainsKey(information.Value.RegistrationId))
                {
                    var registrationInformation = GetRegistrationInformation(information.Value.RegistrationId);

                    if (String.IsNullOrWhiteSpace(registrationInformation.CountServiceUrl))
                    {
                        continue;
                    }

                    registrationInformationPerId.Add(information.Value.RegistrationId, registrationInformation);

                    // Several registrations may share one URL, so the list is created only once
                    // per URL.
                    if (!remarkStatusPerCountServiceUrl.ContainsKey(registrationInformation.CountServiceUrl))
                    {
                        remarkStatusPerCountServiceUrl[registrationInformation.CountServiceUrl] = new List<RemarkCountStatus>();
                    }
                }

                // Non-pending entries reach this point only after their registration has been
                // cached and its group created, which is how empty groups arise.
                if (information.Value.State != ConfirmationState.Pending)
                {
                    continue;
                }

                if (information.Value.Type == ConfirmationType.None)
                {
                    continue;
                }

                // The recipient id is the SHA-256 of the UTF-16 bytes of the registration id
                // followed directly by the remark id, both in hyphenated D format.
                var recipientId = Crypto.Instance.GetHash(CustomHashAlgorithmType.Sha256, System.Text.Encoding.Unicode.GetBytes(String.Format("{0}{1:D}",
                                                                                                                                               information.Value.RegistrationId,
                                                                                                                                               information.Value.RemarkId)));
                var countServiceUrl = registrationInformationPerId[information.Value.RegistrationId].CountServiceUrl;
                // Stays null for any type other than the three handled cases, which yields a null
                // Timestamp in the payload.
                DateTime? status = null;

                switch (information.Value.Type)
                {
                    case ConfirmationType.Affected:
                        status = information.Value.AffectedTimestamp;
                        break;

                    case ConfirmationType.Displayed:
                        status = information.Value.DisplayedTimestamp;
                        break;

                    case ConfirmationType.Read:
                        status = information.Value.ReadTimestamp;
                        break;
                }

                remarkStatusPerCountServiceUrl[countServiceUrl].Add(new RemarkCountStatus(information.Value.Id,
                                                                                          information.Value.RemarkId,
                                                                                          status,
                                                                                          recipientId,
                                                                                          registrationInformationPerId[information.Value.RegistrationId].HashedCustomerId,
                                                                                          information.Value.Type,
                                                                                          information.Value.FragmentType,
                                                                                          information.Value.FragmentId));
            }

            return remarkStatusPerCountServiceUrl;
        }

        /// <summary>
        /// Looks up the web service setting and the remark group under the same registration id; a
        /// missing setting yields an empty URL, which the caller treats as a signal to skip that
        /// registration.
        /// </summary>
        private static RegistrationInformation GetRegistrationInformation(Guid registrationId)
        {
            var database = DatabaseFactory.CurrentDatabase.Invoke();
            database.WebServiceSettings.Items.TryGetValue(registrationId, out WebServiceSetting webServiceSetting);
            database.RemarkGroups.Items.TryGetValue(registrationId, out var remarkGroup);
            // The stored customer id is Base64-decoded and decrypted; a missing group or a blank
            // id gives an empty string.
            var customerId = (remarkGroup == null || String.IsNullOrWhiteSpace(remarkGroup.CustomerId)) ?
                                String.Empty :
                                SensitiveDataSecurity.GetDecryptedString(Helper.GetBytesFromBase64(remarkGroup.CustomerId, "25C6"));
            // Hashes the decrypted id with SHA-1 over its UTF-16 bytes, or leaves it empty so that
            // no hash is computed for a blank id.
            var hashedCustomerId = String.IsNullOrWhiteSpace(customerId) ?
                                    String.Empty :
                                    Crypto.Instance.GetHash(CustomHashAlgorithmType.Sha1, System.Text.Encoding.Unicode.GetBytes(customerId));

            return new RegistrationInformation
            {
                CountServiceUrl = webServiceSetting?.ReadingConfirmationUrl ?? string.Empty,
                HashedCustomerId = hashedCustomerId
            };
        }
    }
}
