/*
 * Opens an encrypted SQLite database, creates its tables and rebuilds the remark and
 * remark-history tables that still carry a legacy reading-confirmation column. It then loads each
 * table into in-memory observable dictionaries exposed as properties. The constructor blocks until
 * the schema work ends. InitializeCache runs the Load*Async methods in a fixed order, and each one
 * skips its work unless its cache is missing or forceReload is set. Loaders delete rows whose
 * registration id has no live registration. SaveAsync, RemoveAsync and CloseAsync share one static
 * semaphore. After the first initialization, an unregister event purges that registration's cached
 * and stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.ErrorLogging.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using Microsoft.AppCenter.Crashes;
using SQLite;
using Xamarin.Forms;
using CategoryDatabaseModel = PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels.CategoryDatabaseModel;
using CategoryLocalizationDatabaseModel = PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels.CategoryLocalizationDatabaseModel;
using CategoryGroupDatabaseModel = PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels.CategoryGroupDatabaseModel;
using CategoryGroupLocalizationDatabaseModel = PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels.CategoryGroupLocalizationDatabaseModel;
using CategorySubscriptionDatabaseModel = PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels.CategorySubscriptionDatabaseModel;
using System.Reflection;
using System.Text;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage {
    /// <summary>
    /// Single implementation of IDatabase in this document. Schema setup happens in the constructor
    /// and cache filling happens in InitializeCache, so a new instance must be initialized before
    /// its properties are used.
    /// </summary>
    public class Database : IDatabase {
        /// <summary>
        /// Static, so it is shared by every Database instance in the process. Once it is true,
        /// SubscribeEvents is not called again, even from another instance's InitializeCache.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// One async connection serves all reads and writes. Reads through Table&lt;T&gt;() do not
        /// take the semaphore; only SaveAsync, RemoveAsync and CloseAsync do.
        /// </summary>
        private readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// Static with a count of 1, so at most one insert, update, delete or close runs at a time
        /// across all instances.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);

        /// <summary>
        /// Passphrase fed to Rfc2898DeriveBytes in the constructor. The derived key, not this
        /// string, is what the connection receives.
        /// </summary>
        private const string Key = "REPLACE_WITH_DATABASE_KEY";
        /// <summary>
        /// Passed as the salt argument of Rfc2898DeriveBytes. Changing either this or Key changes
        /// the derived key, and an existing database file could then no longer be opened with it.
        /// </summary>
        private readonly byte[] _initializationVector = Encoding.UTF8.GetBytes("REPLACE_WITH_DATABASE_SALT");
        /// <summary>
        /// Key length in bits. The constructor requests KeySize / 8 = 32 bytes from the derivation.
        /// </summary>
        private const int KeySize = 256;

        /// <summary>
        /// Each cache property stays null until its Load method runs. The setters are private, so
        /// only this class replaces them.
        /// </summary>
        public ApplicationSettings ApplicationSettings { get; private set; }
        public RemarkGroupRegistrations RemarkGroupRegistrations { get; private set; }
        public RemarkGroups RemarkGroups { get; private set; }
        public WebServiceSettings WebServiceSettings { get; private set; }
        public RemarksFiles RemarksFiles { get; private set; }
        /// <summary>
        /// Remarks is a container shared by four loaders: Items, History, Settings and
        /// Confirmations. Any of them may create it, and each fills only its own dictionary.
        /// </summary>
        public Models.Remarks Remarks { get; private set; }
        /// <summary>
        /// Categorizations is shared the same way by the hierarchy, subscription and settings
        /// loaders.
        /// </summary>
        public Categorizations Categorizations { get; private set; }
        public Models.ErrorLog ErrorLog { get; private set; }
        /// <summary>
        /// Notifications is shared by the scheduled-notification loader and the
        /// notification-settings loader.
        /// </summary>
        public Models.Notifications Notifications { get; private set; }

        /// <summary>
        /// Derives the encryption key, opens the connection and creates or migrates every table
        /// before returning. Because the work is waited on synchronously, a failure in table
        /// creation surfaces as an exception from this constructor. The migrations are the
        /// exception to this: their failures are logged inside the task and not thrown.
        /// </summary>
        public Database(string databasePath) {
            // Uses the constructor that takes only a password and a salt, so the iteration count
            // and hash are the class defaults. Changing them would derive a different key.
            var securityKey = new Rfc2898DeriveBytes(Key, _initializationVector);
            // The true argument makes sqlite-net store DateTime values as ticks. The 32 derived
            // bytes are passed as the key, and the three nulls leave the pre-key action, post-key
            // action and VFS name unset.
            var options = new SQLiteConnectionString(databasePath, true, securityKey.GetBytes(Convert.ToInt32(KeySize / 8)),
                null, null, null);

            _database = new SQLiteAsyncConnection(options);

            // The async schema work runs on the thread pool and is blocked on with Wait(). Its
            // continuations therefore never need the calling thread, which a blocking Wait on a UI
            // thread would otherwise deadlock.
            Task.Run(async () => {
                // Create the tables if not exists
                await _database.CreateTableAsync<ApplicationSettingsDatabaseModel>();
                // CreateTableAsync creates a missing table and adds newly mapped columns to an
                // existing one. It never removes columns, which is why the legacy column handled
                // below has to be dropped by rebuilding the table.
                await _database.CreateTableAsync<RemarkGroupRegistrationDatabaseModel>();
                await _database.CreateTableAsync<CodeRegistrationDatabaseModel>();
                await _database.CreateTableAsync<EmailRegistrationDatabaseModel>();
                await _database.CreateTableAsync<IntuneRegistrationDatabaseModel>();
                await _database.CreateTableAsync<WebServiceSettingDatabaseModel>();
                await _database.CreateTableAsync<RemarkGroupDatabaseModel>();
                await _database.CreateTableAsync<RemarksFileDatabaseModel>();
                await _database.CreateTableAsync<ErrorLogDatabaseModel>();
                await _database.CreateTableAsync<CategoryDatabaseModel>();
                await _database.CreateTableAsync<CategoryLocalizationDatabaseModel>();
                await _database.CreateTableAsync<CategoryGroupDatabaseModel>();
                await _database.CreateTableAsync<CategoryGroupLocalizationDatabaseModel>();
                await _database.CreateTableAsync<CategorySubscriptionDatabaseModel>();
                await _database.CreateTableAsync<CategorizationSettingDatabaseModel>();
                // The confirmation table must exist before the remark migration below inserts the
                // legacy states into it.
                await _database.CreateTableAsync<RemarkConfirmationDatabaseModel>();
                // This runs before the legacy-column check, so an existing remark table already
                // has every currently mapped column. The INSERT ... SELECT in the migration
                // depends on that, because it selects all mapped columns from the backup.
                await _database.CreateTableAsync<RemarkDatabaseModel>();
                
                // The table name comes from the sqlite-net mapping, so the raw SQL below follows
                // any table name the model declares.
                var remarksTableMappingSync = await _database.GetMappingAsync<RemarkDatabaseModel>();
                string remarksTableName = remarksTableMappingSync.TableName;
                var remarksTableInfos = await _database.ExecuteScalarAsync<int>(
                    "SELECT COUNT(*) AS colcount FROM pragma_table_info(?) WHERE name='ReadingConfirmationState'", remarksTableName
                );
                // The rebuild removes the column, so after it succeeds this condition is false on
                // every later start.
                if (remarksTableInfos > 0) {
                    try {
                        // sqlite-net runs the delegate on a synchronous connection inside a
                        // transaction. An exception thrown inside rolls the transaction back and
                        // is rethrown to the catch below.
                        await _database.RunInTransactionAsync((connection) => {
                            // Rename table to backup
                            connection.Execute("ALTER TABLE " + remarksTableName + " RENAME TO backup;");
                            
                            // Create table again
                            connection.CreateTable<RemarkDatabaseModel>();
                            
                            // Read columns but the deleted one out of the table mapping
                            var columns = connection.GetMapping<RemarkDatabaseModel>().Columns;
                            // The column list comes from the current mapping, which no longer
                            // contains ReadingConfirmationState. For mapped columns A, B and C
                            // this yields "A,B,C", and the legacy column is left behind in the
                            // backup table.
                            var columnNames = String.Join(",", columns.Select((p) => (p.Name)));
                            
                            // Copy old columns into the new table
                            connection.Execute("INSERT INTO " + remarksTableName + " (" + columnNames + ") SELECT " + columnNames + " FROM backup;");
                            
                            // Reads the remarks from the rebuilt table, which now holds the copied
                            // rows, to drive the per-remark confirmation inserts.
                            var remarks = connection.Table<RemarkDatabaseModel>().ToArray();
                            var remarkConfirmationTableName = connection.GetMapping<RemarkConfirmationDatabaseModel>().TableName;
                            // Column names are read from each property's [Column] attribute. If a
                            // property lacks the attribute, GetCustomAttribute returns null and
                            // the .Name access throws, which aborts this migration into the catch
                            // below.
                            var remarkIdKeyName = typeof(RemarkDatabaseModel).GetProperty("RemarkId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("Id")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationRegistrationIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("RegistrationId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationRemarkIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("RemarkId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationFragmentTypeKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("FragmentType")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationFragmentIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("FragmentId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationStateKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("State")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationTypeKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("Type")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            
                            // Migrate state from legacy read confirmation state to general remark confirmation table
                            foreach (var remark in remarks) {
                                // Looks up the legacy state for this remark in the backup table by
                                // its RemarkId column. ExecuteScalar<int> returns the first column
                                // of the first row.
                                var readingConfirmationState = connection.ExecuteScalar<int>("SELECT ReadingConfirmationState FROM backup WHERE " + remarkIdKeyName + " = ?", remark.RemarkId);
                                // Seven columns but six placeholders: FragmentId is written as the
                                // literal empty string. LoadRemarkConfirmationsAsync later fails
                                // Guid.TryParse on that value and loads it as a null fragment id.
                                // Every remark gets a new Read confirmation with a fresh Guid and
                                // fragment type Remark.
                                connection.Execute(String.Format(
                                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES (?, ?, ?, ?, '', ?, ?)",
                                    remarkConfirmationTableName, confirmationIdKeyName, confirmationRegistrationIdKeyName, confirmationRemarkIdKeyName, confirmationFragmentTypeKeyName, confirmationFragmentIdKeyName, confirmationStateKeyName, confirmationTypeKeyName),
                                    Guid.NewGuid(), remark.RegistrationId, remark.RemarkId, (int)RemarkFragmentType.Remark, readingConfirmationState, (int) MobileClient.Models.Remark.Enums.ConfirmationType.Read
                                );
                            }
                            
                            // Destroy backup
                            connection.Execute("DROP TABLE backup;");
                            
                            // Commit all
                            connection.Commit();
                            // VACUUM rebuilds the database file, reclaiming the pages freed by
                            // dropping the backup table.
                            connection.Execute("VACUUM");
                        });
                    }
                    catch (Exception exception) {
                        // The exception is logged with this code, and schema setup goes on with
                        // the remaining tables. If the failure happened before the commit, the
                        // legacy column is still present, so the check above runs the migration
                        // again on the next start.
                        CloudLogger.LogException(exception, "B0B3");
                    }
                }
                
                // The remaining remark-related tables are created only after the remark migration,
                // in the same order as before.
                await _database.CreateTableAsync<RemarkDateTimeDatabaseModel>();
                await _database.CreateTableAsync<RemarkLocalizationDatabaseModel>();
                await _database.CreateTableAsync<RemarkCategoryRestrictionDatabaseModel>();
                await _database.CreateTableAsync<StatusUpdateDatabaseModel>();
                await _database.CreateTableAsync<StatusUpdateLocalizationDatabaseModel>();
                await _database.CreateTableAsync<ResolveMessageDatabaseModel>();
                await _database.CreateTableAsync<ResolveMessageLocalizationDatabaseModel>();
                // Created, or given its new columns, before the check below for the same reason as
                // the remark table: the INSERT ... SELECT needs every mapped column in the backup.
                await _database.CreateTableAsync<RemarkHistoryDatabaseModel>();
                
                // Same rebuild as for the remark table, applied to the history table. Unlike the
                // remark migration, it skips remarks that already have a confirmation row.
                var remarksHistoryTableMappingSync = await _database.GetMappingAsync<RemarkHistoryDatabaseModel>();
                string remarksHistoryTableName = remarksHistoryTableMappingSync.TableName;
                var remarksHistoryTableInfos = await _database.ExecuteScalarAsync<int>(
                    "SELECT COUNT(*) AS colcount FROM pragma_table_info(?) WHERE name='ReadingConfirmationState'", remarksHistoryTableName
                );
                // True only while the history table still has the legacy column.
                if (remarksHistoryTableInfos > 0) {
                    try {
                        await _database.RunInTransactionAsync((connection) => {
                            // Rename table to backup
                            connection.Execute("ALTER TABLE " + remarksHistoryTableName + " RENAME TO backup;");
                            
                            // Create table again
                            connection.CreateTable<RemarkHistoryDatabaseModel>();
                            
                            // Read columns but the deleted one out of the table mapping
                            var columns = connection.GetMapping<RemarkHistoryDatabaseModel>().Columns;
                            var columnNames = String.Join(",", columns.Select((p) => (p.Name)));
                            
                            // Copy old columns into the new table
                            connection.Execute("INSERT INTO " + remarksHistoryTableName + " (" + columnNames + ") SELECT " + columnNames + " FROM backup;");
                            
                            // The copied history rows drive the loop that migrates their legacy
                            // states.
                            var remarks = connection.Table<RemarkHistoryDatabaseModel>().ToArray();
                            // Snapshot of the confirmations taken before the loop. It already
                            // includes rows inserted by the remark migration above, so a history
                            // entry whose RemarkId was migrated there gets no second row.
                            var confirmations = connection.Table<RemarkConfirmationDatabaseModel>().ToArray();
                            var remarkConfirmationTableName = connection.GetMapping<RemarkConfirmationDatabaseModel>().TableName;
                            // The history table's RemarkId column is used to find the legacy state
                            // in the backup table, because a history row keeps the id of the
                            // remark it came from.
                            var historyRemarkIdKeyName = typeof(RemarkHistoryDatabaseModel).GetProperty("RemarkId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("Id")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationRegistrationIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("RegistrationId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationRemarkIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("RemarkId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationFragmentTypeKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("FragmentType")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationFragmentIdKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("FragmentId")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationStateKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("State")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            var confirmationTypeKeyName = typeof(RemarkConfirmationDatabaseModel).GetProperty("Type")!.GetCustomAttribute<ColumnAttribute>()!.Name;
                            
                            // Migrate state from legacy read confirmation state to general remark confirmation table
                            foreach (var remark in remarks) {
                                // Check if we have already migrated the confirmations table for this item
                                if (confirmations.Any(confirmation => confirmation.RemarkId == remark.RemarkId))
                                    continue;
                                
                                // Reads the legacy state of the first backup row whose RemarkId
                                // column matches.
                                var readingConfirmationState = connection.ExecuteScalar<int>("SELECT ReadingConfirmationState FROM backup WHERE " + historyRemarkIdKeyName + " = ?", remark.RemarkId);
                                // Same insert shape as the remark migration: an empty-string
                                // FragmentId, fragment type Remark and confirmation type Read.
                                connection.Execute(String.Format(
                                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES (?, ?, ?, ?, '', ?, ?)",
                                    remarkConfirmationTableName, confirmationIdKeyName, confirmationRegistrationIdKeyName, confirmationRemarkIdKeyName, confirmationFragmentTypeKeyName, confirmationFragmentIdKeyName, confirmationStateKeyName, confirmationTypeKeyName),
                                    Guid.NewGuid(), remark.RegistrationId, remark.RemarkId, (int)RemarkFragmentType.Remark, readingConfirmationState, (int) MobileClient.Models.Remark.Enums.ConfirmationType.Read
                                );
                            }
                            
                            // Destroy backup
                            connection.Execute("DROP TABLE backup;");
                            
                            // Commit all
                            connection.Commit();
                            connection.Execute("VACUUM");
                        });
                    }
                    catch (Exception exception) {
                        // Failure handling is identical to the remark migration, including the
                        // same log code.
                        CloudLogger.LogException(exception, "B0B3");
                    }
                }
                
                // History child tables are created after the history migration.
                await _database.CreateTableAsync<RemarkHistoryDateTimeDatabaseModel>();
                await _database.CreateTableAsync<RemarkHistoryLocalizationDatabaseModel>();
                await _database.CreateTableAsync<RemarkHistoryCategoryDatabaseModel>();
                await _database.CreateTableAsync<StatusUpdateHistoryDatabaseModel>();
                await _database.CreateTableAsync<StatusUpdateHistoryLocalizationDatabaseModel>();
                await _database.CreateTableAsync<ResolveMessageHistoryDatabaseModel>();
                await _database.CreateTableAsync<ResolveMessageHistoryLocalizationDatabaseModel>();
                await _database.CreateTableAsync<RemarkHistoryCategoryLocalizationDatabaseModel>();
                
                // Per-registration remark settings. LoadRemarkHistoryAsync reads the history
                // expiration offset from them.
                await _database.CreateTableAsync<RemarksSettingsDatabaseModel>();
                
                // Notification tables come last. Nothing in the migrations above depends on them.
                await _database.CreateTableAsync<ScheduledNotificationDatabaseModel>();
                await _database.CreateTableAsync<NotificationSettingsDatabaseModel>();
                
            }).Wait();
        }

        /// <summary>
        /// RegistrationManager.OnUnregister is a static event. InitializeCache guards this call
        /// with _initialized so the handler is attached only once per process.
        /// </summary>
        private void SubscribeEvents() {
            RegistrationManager.OnUnregister += RegistrationManagerOnUnregister;
        }

        /// <summary>
        /// Runs as async void, so the event raiser does not wait for it and any exception it throws
        /// is not observed by the caller. It dereferences every cache property, so it relies on
        /// InitializeCache having loaded them all first.
        /// </summary>
        private async void RegistrationManagerOnUnregister(object sender, Guid registrationId) {
            // Data scoped to a remark group is purged only when that registration has a loaded
            // remark group. Otherwise only the registration records below are removed.
            if (RemarkGroups.Items.ContainsKey(registrationId)) {
                await RemarkGroups.Items.TryRemoveAsync(registrationId, false);
                await WebServiceSettings.Items.TryRemoveAsync(registrationId, false);
                await RemarksFiles.Items.TryRemoveAsync(registrationId, false);
                
                // Categorization hierarchy, subscriptions and settings for the registration are
                // removed before the remarks that may refer to those categories.
                await Categorizations.RemoveHierarchyItemsByRegistrationIdAsync(registrationId);
                await Categorizations.RemoveCategorySubscriptionsByRegistrationId(registrationId);
                await Categorizations.Settings.TryRemoveAsync(registrationId, false);
                
                // Current remarks, history, remark settings and confirmations for this
                // registration are removed in that order.
                await Remarks.RemoveRemarksByRegistrationIdAsync(registrationId);
                await Remarks.RemoveFromHistoryByRegistrationIdAsync(registrationId);
                await Remarks.Settings.TryRemoveAsync(registrationId, false);
                await Remarks.RemoveFromConfirmationsByRegistrationIdAsync(registrationId);
                
                await Notifications.RemoveScheduledNotificationsByRegistrationId(registrationId);
            }

            // Registration records are removed whether or not a remark group existed. This covers
            // registrations that never finished and have no group.
            await RemarkGroupRegistrations.Items.TryRemoveAsync(registrationId, false);
            await RemarkGroupRegistrations.CodeRegistrations.TryRemoveAsync(registrationId, false);
            await RemarkGroupRegistrations.EmailRegistrations.TryRemoveAsync(registrationId, false);
            await RemarkGroupRegistrations.IntuneRegistrations.TryRemoveAsync(registrationId, false);
        }

        /// <summary>
        /// Takes the shared semaphore, so the connection is not closed while a SaveAsync or
        /// RemoveAsync holds it.
        /// </summary>
        public async Task CloseAsync() {
            await SemaphoreSlim.WaitAsync();
            await _database.CloseAsync();
            SemaphoreSlim.Release();
        }

        /// <summary>
        /// Loads every cache in a fixed order. Registrations come first, and their loader deletes
        /// Removed registrations from the database, so the IsValidRegistrationId checks in later
        /// loaders already see them as gone. Remark settings load before history, which reads the
        /// expiry offsets. Confirmations load last, so rows deleted by the remark and history
        /// loaders leave their confirmations orphaned, and those are then removed.
        /// </summary>
        public async Task InitializeCache(bool forceReload = false) {
            await LoadApplicationSettingsAsync(forceReload);
            await LoadRemarkGroupRegistrationsAsync(forceReload);
            await LoadWebServiceSettingsAsync(forceReload);
            await LoadRemarkGroupsAsync(forceReload);
            await LoadRemarksFilesAsync(forceReload);
            
            await LoadErrorLogAsync(forceReload);
            
            await LoadCategorizationHierarchyAsync(forceReload);
            await LoadCategorySubscriptionsAsync(forceReload);
            await LoadCategorizationSettingsAsync(forceReload);
            await LoadRemarksSettingsAsync(forceReload);

            await LoadRemarksAsync(forceReload);
            await LoadRemarkHistoryAsync(forceReload);
            
            await LoadScheduledNotificationsAsync(forceReload);
            await LoadNotificationSettingsAsync(forceReload);
            
            await LoadRemarkConfirmationsAsync(forceReload);

            // forceReload calls after the first one refill the caches but do not subscribe the
            // unregister handler again.
            if (!_initialized) {
                _initialized = true;

                SubscribeEvents();
            }
        }

        /// <summary>
        /// Reads the single settings row. When none exists, it saves defaults as a new row and
        /// calls itself with forceReload set, so the cached object is built from the stored row
        /// rather than from the defaults.
        /// </summary>
        public async Task LoadApplicationSettingsAsync(bool forceReload = false) {
            if (ApplicationSettings != null && !forceReload) return;

            var result = await _database.Table<ApplicationSettingsDatabaseModel>().FirstOrDefaultAsync();

            if (result == null) {
                ApplicationSettings = ApplicationSettings.CreateWithDefaultValuesAsync();
                await ApplicationSettings.SaveToDatabase(true);
                await LoadApplicationSettingsAsync(true);
                return;
            }

            // The stored ints are cast to ApplicationSettingsFlags and ThemeType. Version.Parse
            // throws if PersistentStorageVersion is not a valid version string.
            ApplicationSettings = new ApplicationSettings(result.Id, result.ApplicationLanguage, Version.Parse(result.PersistentStorageVersion), (ApplicationSettingsFlags)result.Flags, (ThemeType)result.Theme, result.SendErrorLogs, result.RemarkDisplayLanguage, result.CustomUpdateSource);
        }

        /// <summary>
        /// Loads registrations first and their code, email and Intune details after. A detail row
        /// is kept only if its registration id made it into Items, which excludes both missing
        /// registrations and ones just deleted as Removed. Unlike the other loaders, these checks
        /// use the in-memory Items rather than a database query.
        /// </summary>
        public async Task LoadRemarkGroupRegistrationsAsync(bool forceReload = false) {
            if (RemarkGroupRegistrations != null && !forceReload) return;

            var remarkGroupRegistrations = await _database.Table<RemarkGroupRegistrationDatabaseModel>().ToArrayAsync();
            var codeRegistrations = await _database.Table<CodeRegistrationDatabaseModel>().ToArrayAsync();
            var emailRegistrations = await _database.Table<EmailRegistrationDatabaseModel>().ToArrayAsync();
            var intuneRegistrations = await _database.Table<IntuneRegistrationDatabaseModel>().ToArrayAsync();

            // On the first load the collection is created. On a reload the handler is detached
            // before clearing, so clearing and refilling happen with no handler attached.
            if (RemarkGroupRegistrations == null) RemarkGroupRegistrations = new RemarkGroupRegistrations();
            else {
                RemarkGroupRegistrations.RemoveEventHandler();
                RemarkGroupRegistrations.Clear();
            }

            foreach (var remarkGroupRegistrationItem in remarkGroupRegistrations) {
                // Check if item has been deleted
                if (remarkGroupRegistrationItem.RegistrationStatus == (int) Registration.Enums.RegistrationStatus.Removed) {
                    // Remove item from database and continue with next item
                    await RemoveAsync(remarkGroupRegistrationItem);
                    // A Removed registration is dropped from the database and never reaches Items,
                    // so its detail rows below are also deleted.
                    continue;
                } 
                
                // An empty or whitespace RemarkGroupId becomes null. Any other value must be a
                // valid Guid, or Guid.Parse throws.
                RemarkGroupRegistrations.Items.AddOrUpdate(
                    remarkGroupRegistrationItem.RegistrationId,
                    new RemarkGroupRegistration(
                        remarkGroupRegistrationItem.RegistrationId, 
                        (Registration.Enums.RegistrationMethod)remarkGroupRegistrationItem.RegistrationMethod,
                        (Registration.Enums.RegistrationSource) remarkGroupRegistrationItem.RegistrationSource,
                        (Registration.Enums.RegistrationStatus) remarkGroupRegistrationItem.RegistrationStatus,
                        remarkGroupRegistrationItem.RegisteredOn,
                        remarkGroupRegistrationItem.DeviceDescription,
                        remarkGroupRegistrationItem.AllowLogout,
                        remarkGroupRegistrationItem.SupportEmailAddress,
                        string.IsNullOrWhiteSpace(remarkGroupRegistrationItem.RemarkGroupId) ? null : Guid.Parse(remarkGroupRegistrationItem.RemarkGroupId)
                    )
                );
            }

            // Each code registration is keyed by its registration id, so at most one is kept per
            // registration.
            foreach (var codeRegistrationItem in codeRegistrations) {
                // Check if code registration is still a valid one
                if (!RemarkGroupRegistrations.Items.ContainsKey(codeRegistrationItem.RegistrationId)) {
                    await RemoveAsync(codeRegistrationItem);
                    continue;
                }
                
                RemarkGroupRegistrations.CodeRegistrations.AddOrUpdate(
                    codeRegistrationItem.RegistrationId,
                    new CodeRegistration(
                        codeRegistrationItem.RegistrationId,
                        codeRegistrationItem.Code,
                        codeRegistrationItem.Label)
                );
            }

            foreach (var emailRegistrationItem in emailRegistrations) {
                // Check if email registration is still a valid one
                if (!RemarkGroupRegistrations.Items.ContainsKey(emailRegistrationItem.RegistrationId)) {
                    await RemoveAsync(emailRegistrationItem);
                    continue;
                }
                
                RemarkGroupRegistrations.EmailRegistrations.AddOrUpdate(
                    emailRegistrationItem.RegistrationId,
                    new EmailRegistration(
                        emailRegistrationItem.RegistrationId,
                        emailRegistrationItem.EmailAddress,
                        emailRegistrationItem.Region,
                        emailRegistrationItem.VerificationToken)
                    );
            }

            foreach (var intuneRegistrationItem in intuneRegistrations) {
                // Check if intune registration is still a valid one
                if (!RemarkGroupRegistrations.Items.ContainsKey(intuneRegistrationItem.RegistrationId)) {
                    await RemoveAsync(intuneRegistrationItem);
                    continue;
                }
                
                RemarkGroupRegistrations.IntuneRegistrations.AddOrUpdate(
                    intuneRegistrationItem.RegistrationId,
                    new IntuneRegistration(
                        intuneRegistrationItem.RegistrationId,
                        intuneRegistrationItem.IntuneApplicationId,
                        intuneRegistrationItem.IntuneRedirectUri,
                        intuneRegistrationItem.EmailUserAttributeName,
                        intuneRegistrationItem.RemarkGroupUserAttributeName,
                        intuneRegistrationItem.AccessToken,
                        intuneRegistrationItem.AccessTokenType,
                        intuneRegistrationItem.TenantId,
                        intuneRegistrationItem.EmailAddress
                    )
                );
            }

            // The handler is reattached only after all four collections are filled.
            RemarkGroupRegistrations.AddEventHandler();
        }

        /// <summary>
        /// Settings are keyed by registration id. Rows whose registration is missing or Removed in
        /// the database are deleted instead of cached.
        /// </summary>
        public async Task LoadWebServiceSettingsAsync(bool forceReload = false) {
            if (WebServiceSettings != null && !forceReload) return;

            var webServiceSettings = await _database.Table<WebServiceSettingDatabaseModel>().ToArrayAsync();

            if (WebServiceSettings == null) WebServiceSettings = new WebServiceSettings();
            else {
                WebServiceSettings.RemoveEventHandler();
                WebServiceSettings.Clear();
            }
            
            foreach (var webServiceSetting in webServiceSettings) {
                if (!await IsValidRegistrationId(webServiceSetting.RegistrationId)) {
                    await RemoveAsync(webServiceSetting);
                    continue;
                }

                // A stored app version that does not parse becomes 0.0.0. For example, null or
                // "abc" both produce 0.0.0.
                var success = Version.TryParse(webServiceSetting.StoredAppVersion, out var storedAppVersion);
                if (!success) storedAppVersion = new Version(0, 0, 0);
                
                WebServiceSettings.Items.AddOrUpdate(
                    webServiceSetting.RegistrationId,
                    new Models.WebServiceSetting(
                        webServiceSetting.RegistrationId,
                        webServiceSetting.LastServiceSynchronizationTimestamp,
                        webServiceSetting.ReadingConfirmationUrl,
                        storedAppVersion)
                );
            }

            WebServiceSettings.AddEventHandler();
        }

        /// <summary>
        /// Remark groups are keyed by registration id, so one group is cached per registration. The
        /// unregister handler tests this dictionary.
        /// </summary>
        public async Task LoadRemarkGroupsAsync(bool forceReload = false) {
            if (RemarkGroups != null && !forceReload) return;

            var remarkGroups = await _database.Table<RemarkGroupDatabaseModel>().ToArrayAsync();

            if (RemarkGroups == null) RemarkGroups = new RemarkGroups();
            else {
                RemarkGroups.RemoveEventHandler();
                RemarkGroups.Clear();
            }
            
            foreach (var remarkGroup in remarkGroups) {
                if (!await IsValidRegistrationId(remarkGroup.RegistrationId)) {
                    await RemoveAsync(remarkGroup);
                    continue;
                }
                
                RemarkGroups.Items.AddOrUpdate(
                    remarkGroup.RegistrationId,
                    new RemarkGroup(
                        remarkGroup.RegistrationId,
                        remarkGroup.Id,
                        remarkGroup.CustomerId,
                        remarkGroup.Licencee)
                );
            }

            RemarkGroups.AddEventHandler();
        }

        /// <summary>
        /// Remarks files are keyed by registration id. Unlike the web service settings,
        /// Version.Parse is used here, so a malformed stored version throws.
        /// </summary>
        public async Task LoadRemarksFilesAsync(bool forceReload = false) {
            if (RemarksFiles != null && !forceReload) return;

            var remarksFiles = await _database.Table<RemarksFileDatabaseModel>().ToArrayAsync();

            if (RemarksFiles == null) RemarksFiles = new RemarksFiles();
            else {
                RemarksFiles.RemoveEventHandler();
                RemarksFiles.Clear();
            }
            
            foreach (var remarksFileEntry in remarksFiles) {
                if (!await IsValidRegistrationId(remarksFileEntry.RegistrationId)) {
                    await RemoveAsync(remarksFileEntry);
                    continue;
                }
                
                RemarksFiles.Items.AddOrUpdate(
                    remarksFileEntry.RegistrationId,
                    new RemarksFile(
                        remarksFileEntry.RegistrationId,
                        remarksFileEntry.FilePath,
                        remarksFileEntry.ExpiredValidityTimepoint,
                        remarksFileEntry.LastModified,
                        remarksFileEntry.LastUpdate,
                        Version.Parse(remarksFileEntry.Version),
                        (RemarksFileFlags)remarksFileEntry.Flags)
                );
            }

            RemarksFiles.AddEventHandler();
        }

        /// <summary>
        /// Loads each remark table once and joins the rows in memory by RemarkId. Every nested
        /// lookup scans a whole array, so the work grows with remarks times related rows.
        /// </summary>
        public async Task LoadRemarksAsync(bool forceReload = false) {
            if (Remarks?.Items != null && !forceReload) return;
            
            // Only the Items dictionary is created or cleared here. History, Settings and
            // Confirmations in the same container are left as they are.
            if (Remarks == null) Remarks = new Models.Remarks { Items = new DatabaseObjectConcurrentObservableDictionary<Guid, Remark>() };
            else if (Remarks.Items == null) Remarks.Items = new DatabaseObjectConcurrentObservableDictionary<Guid, Remark>();
            else {
                Remarks.RemoveRemarkListEventHandler();
                Remarks.Items.Clear();
            }

            var remarks = await _database.Table<RemarkDatabaseModel>().ToArrayAsync();
            var remarkLocalizations = await _database.Table<RemarkLocalizationDatabaseModel>().ToArrayAsync();
            var remarkCategoryRestrictions = await _database.Table<RemarkCategoryRestrictionDatabaseModel>().ToArrayAsync();
            var remarkDateTimes = await _database.Table<RemarkDateTimeDatabaseModel>().ToArrayAsync();
            var statusUpdates = await _database.Table<StatusUpdateDatabaseModel>().ToArrayAsync();
            var statusUpdateLocalizations = await _database.Table<StatusUpdateLocalizationDatabaseModel>().ToArrayAsync();
            var resolveMessages = await _database.Table<ResolveMessageDatabaseModel>().ToArrayAsync();
            var resolveMessageLocalizations = await _database.Table<ResolveMessageLocalizationDatabaseModel>().ToArrayAsync();
            // Caches validity per registration id. Fifty remarks under one registration cost one
            // database query instead of fifty.
            var validatedRegistrationIds = new Dictionary<Guid, bool>();

            foreach (var remarkDatabaseModel in remarks) {
                if (!validatedRegistrationIds.TryGetValue(remarkDatabaseModel.RegistrationId, out var remarkRegistrationValid)) {
                    remarkRegistrationValid = await IsValidRegistrationId(remarkDatabaseModel.RegistrationId);
                    validatedRegistrationIds.Add(remarkDatabaseModel.RegistrationId, remarkRegistrationValid);
                }
                
                // First throws if a remark has no StartTime row, and the EndTime lookup below does
                // the same. Each remark is therefore expected to have both date-time rows, keyed
                // by its RemarkId.
                var receiptDateTime = remarkDateTimes.First(item => item.SourceId == remarkDatabaseModel.RemarkId && item.SourceFragment == (int)RemarkDateTimeSource.StartTime);
                var receiptDateTimeModel = new RemarkDateTime(receiptDateTime.Id, receiptDateTime.SourceId, (RemarkDateTimeSource)receiptDateTime.SourceFragment, receiptDateTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)receiptDateTime.Localization, receiptDateTime.IsVisible);
                var modificationDateTime = remarkDateTimes.First(item => item.SourceId == remarkDatabaseModel.RemarkId && item.SourceFragment == (int)RemarkDateTimeSource.EndTime);
                var modificationDateTimeModel = new RemarkDateTime(modificationDateTime.Id, modificationDateTime.SourceId, (RemarkDateTimeSource)modificationDateTime.SourceFragment, modificationDateTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)modificationDateTime.Localization, modificationDateTime.IsVisible);
                // A status update is optional. Only the first row with a matching RemarkId is
                // used.
                StatusUpdate statusUpdateModel = null;
                var statusUpdateDatabaseModel = statusUpdates.FirstOrDefault(statusUpdateItem => statusUpdateItem.RemarkId == remarkDatabaseModel.RemarkId);
                if (statusUpdateDatabaseModel != null) {
                    statusUpdateModel = new StatusUpdate(statusUpdateDatabaseModel.Id, statusUpdateDatabaseModel.RemarkId, statusUpdateDatabaseModel.ViewedAt);
                    foreach (var localization in statusUpdateLocalizations.Where(localization => localization.StatusUpdateId == statusUpdateDatabaseModel.Id)) {
                        var statusUpdateLocalization = new StatusUpdateLocalization(localization.Id, localization.StatusUpdateId, localization.Culture, localization.Message);
                        statusUpdateModel.Localizations.AddOrUpdate(statusUpdateLocalization.Id, statusUpdateLocalization);
                    }
                }

                ResolveMessage resolveMessageModel = null;
                var resolveMessageDatabaseModel = resolveMessages.FirstOrDefault(resolveMessageItem => resolveMessageItem.RemarkId == remarkDatabaseModel.RemarkId);
                if (resolveMessageDatabaseModel != null) {
                    // A resolve message must have its own start-time row, keyed by the message id.
                    var resolveMessageStartTime = remarkDateTimes.First(item => item.SourceId == resolveMessageDatabaseModel.Id && item.SourceFragment == (int)RemarkDateTimeSource.ResolveMessageStartTime);
                    var resolveMessageStartTimeModel = new RemarkDateTime(resolveMessageStartTime.Id, resolveMessageStartTime.SourceId, (RemarkDateTimeSource)resolveMessageStartTime.SourceFragment, resolveMessageStartTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)resolveMessageStartTime.Localization, resolveMessageStartTime.IsVisible);
                    // When the end-time row is missing, one is created from the remark's
                    // modification time, marked not visible and inserted, so the next load finds
                    // it.
                    var resolveMessageEndTime = remarkDateTimes.FirstOrDefault(item => item.SourceId == resolveMessageDatabaseModel.Id && item.SourceFragment == (int)RemarkDateTimeSource.ResolveMessageEndTime);
                    RemarkDateTime resolveMessageEndTimeModel;
                    if (resolveMessageEndTime == null) {
                        resolveMessageEndTimeModel = new RemarkDateTime(Guid.NewGuid(), resolveMessageDatabaseModel.Id, RemarkDateTimeSource.ResolveMessageEndTime, modificationDateTimeModel.UtcValue, modificationDateTimeModel.Localization, false);
                        await resolveMessageEndTimeModel.SaveToDatabase(true);
                    }
                    else
                        resolveMessageEndTimeModel = new RemarkDateTime(resolveMessageEndTime.Id, resolveMessageEndTime.SourceId, (RemarkDateTimeSource)resolveMessageEndTime.SourceFragment, resolveMessageEndTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)resolveMessageEndTime.Localization, resolveMessageEndTime.IsVisible);
                    
                    resolveMessageModel = new ResolveMessage(resolveMessageDatabaseModel.Id, resolveMessageDatabaseModel.RemarkId, resolveMessageDatabaseModel.ViewedAt, resolveMessageEndTimeModel, resolveMessageStartTimeModel);
                    foreach (var localization in resolveMessageLocalizations.Where(localization => localization.ResolveMessageId == resolveMessageDatabaseModel.Id))
                    {
                        var resolveMessageLocalization = new ResolveMessageLocalization(localization.Id, localization.ResolveMessageId, localization.Culture, localization.Message);
                        resolveMessageModel.Localizations.AddOrUpdate(resolveMessageLocalization.Id, resolveMessageLocalization);
                    }
                }
                
                // The cast to ConfirmationType takes RequiredConfirmation as stored, with no range
                // check.
                var remark = new Remark(remarkDatabaseModel.RemarkId, remarkDatabaseModel.RegistrationId, remarkDatabaseModel.ViewedAt, remarkDatabaseModel.LastUpdate, 
                    receiptDateTimeModel, modificationDateTimeModel, statusUpdateModel, resolveMessageModel, (MobileClient.Models.Remark.Enums.ConfirmationType)remarkDatabaseModel.RequiredConfirmation);
                
                foreach (var localization in remarkLocalizations.Where(localization => localization.RemarkId == remarkDatabaseModel.RemarkId)) {
                    var remarkLocalization = new RemarkLocalization(localization.Id, localization.RemarkId, localization.Culture, localization.Reason, localization.Message);
                    remark.Localizations.AddOrUpdate(remarkLocalization.Id, remarkLocalization);
                }

                // Restrictions are keyed by CategoryId, so two rows for the same category collapse
                // into the last one read.
                foreach (var restriction in remarkCategoryRestrictions.Where(restriction => restriction.RemarkId == remarkDatabaseModel.RemarkId)) {
                    var remarkCategoryRestriction = new RemarkCategoryRestriction(restriction.Id, restriction.RemarkId, restriction.CategoryId);
                    remark.CategoryRestrictions.AddOrUpdate(remarkCategoryRestriction.CategoryId, remarkCategoryRestriction);
                }
                
                // Check if remark is valid and don't add it to the remark list
                if (!remarkRegistrationValid) {
                    // The full model is assembled before the validity check, so RemoveFromDatabase
                    // is called on a remark that carries its localizations, restrictions and
                    // messages.
                    await remark.RemoveFromDatabase();
                    continue;
                }
                
                Remarks.Items.AddOrUpdate(remark.RemarkId, remark);
            }

            Remarks.AddRemarkListEventHandler();
        }

        /// <summary>
        /// Loads history entries. Their rows are keyed by HistoryId, and most child rows point at
        /// that HistoryId. Entries with an invalid registration, or older than the registration's
        /// expiry offset, are deleted instead of cached.
        /// </summary>
        public async Task LoadRemarkHistoryAsync(bool forceReload = false) {
            if (Remarks?.History != null && !forceReload) return;

            // Only the History dictionary is created or cleared here.
            if (Remarks == null) Remarks = new Models.Remarks { History = new DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemark>() };
            else if (Remarks.History == null) Remarks.History = new DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemark>();
            else {
                Remarks.RemoveHistoryEventHandler();
                Remarks.History.Clear();
            }
            
            var remarks = await _database.Table<RemarkHistoryDatabaseModel>().ToArrayAsync();
            var remarkLocalizations = await _database.Table<RemarkHistoryLocalizationDatabaseModel>().ToArrayAsync();
            var remarkCategories = await _database.Table<RemarkHistoryCategoryDatabaseModel>().ToArrayAsync();
            var remarkCategoryLocalizations = await _database.Table<RemarkHistoryCategoryLocalizationDatabaseModel>().ToArrayAsync();
            var remarkDateTimes = await _database.Table<RemarkHistoryDateTimeDatabaseModel>().ToArrayAsync();
            var statusUpdates = await _database.Table<StatusUpdateHistoryDatabaseModel>().ToArrayAsync();
            var statusUpdateLocalizations = await _database.Table<StatusUpdateHistoryLocalizationDatabaseModel>().ToArrayAsync();
            var resolveMessages = await _database.Table<ResolveMessageHistoryDatabaseModel>().ToArrayAsync();
            var resolveMessageLocalizations = await _database.Table<ResolveMessageHistoryLocalizationDatabaseModel>().ToArrayAsync();
            var validatedRegistrationIds = new Dictionary<Guid, bool>();

            foreach (var remarkDatabaseModel in remarks) {
                if (!validatedRegistrationIds.TryGetValue(remarkDatabaseModel.RegistrationId, out var remarkRegistrationValid)) {
                    remarkRegistrationValid = await IsValidRegistrationId(remarkDatabaseModel.RegistrationId);
                    validatedRegistrationIds.Add(remarkDatabaseModel.RegistrationId, remarkRegistrationValid);
                }

                // The start-time row must reference the HistoryId. First throws if it is missing.
                var receiptDateTime = remarkDateTimes.First(item => item.SourceId == remarkDatabaseModel.HistoryId && item.SourceFragment == (int)RemarkDateTimeSource.StartTime);
                var receiptDateTimeModel = new RemarkHistoryDateTime(receiptDateTime.Id, receiptDateTime.SourceId, (RemarkDateTimeSource)receiptDateTime.SourceFragment, receiptDateTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)receiptDateTime.Localization, receiptDateTime.IsVisible);
                // The end-time row may still reference the original RemarkId, and First takes
                // whichever matching row comes first.
                var modificationDateTime = remarkDateTimes.First(item => (item.SourceId == remarkDatabaseModel.HistoryId || item.SourceId == remarkDatabaseModel.RemarkId) && item.SourceFragment == (int)RemarkDateTimeSource.EndTime);
                var modificationDateTimeModel = new RemarkHistoryDateTime(modificationDateTime.Id, modificationDateTime.SourceId, (RemarkDateTimeSource)modificationDateTime.SourceFragment, modificationDateTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)modificationDateTime.Localization, modificationDateTime.IsVisible);
                // For example, for remark R archived as history H, an end-time row with SourceId R
                // is rewritten to SourceId H and saved as an update.
                if (modificationDateTime.SourceId == remarkDatabaseModel.RemarkId) {
                    // If remark has been deleted then set source id on items to the history id
                    modificationDateTimeModel.SourceId = remarkDatabaseModel.HistoryId;
                    await modificationDateTimeModel.SaveToDatabase(false);
                }

                HistoryStatusUpdate statusUpdateModel = null;
                var statusUpdateDatabaseModel = statusUpdates.FirstOrDefault(statusUpdateItem => statusUpdateItem.HistoryRemarkId == remarkDatabaseModel.HistoryId);
                if (statusUpdateDatabaseModel != null)
                {
                    // The origin status update id is kept alongside the history-owned id.
                    statusUpdateModel = new HistoryStatusUpdate(statusUpdateDatabaseModel.Id, statusUpdateDatabaseModel.HistoryRemarkId, statusUpdateDatabaseModel.OriginStatusUpdateId, statusUpdateDatabaseModel.ViewedAt);
                    foreach (var localization in statusUpdateLocalizations.Where(localization => localization.StatusUpdateHistoryId == statusUpdateDatabaseModel.Id))
                    {
                        var statusUpdateLocalization = new HistoryStatusUpdateLocalization(localization.Id, localization.StatusUpdateHistoryId, localization.Culture, localization.Message);
                        statusUpdateModel.Localizations.AddOrUpdate(statusUpdateLocalization.Id, statusUpdateLocalization);
                    }
                }

                HistoryResolveMessage historyResolveMessageModel = null;
                var resolveMessageDatabaseModel = resolveMessages.FirstOrDefault(resolveMessageItem => resolveMessageItem.HistoryRemarkId == remarkDatabaseModel.HistoryId);
                if (resolveMessageDatabaseModel != null)
                {
                    var resolveMessageStartTime = remarkDateTimes.First(item => item.SourceId == resolveMessageDatabaseModel.Id && item.SourceFragment == (int)RemarkDateTimeSource.ResolveMessageStartTime);
                    var resolveMessageStartTimeModel = new RemarkHistoryDateTime(resolveMessageStartTime.Id, resolveMessageStartTime.SourceId, (RemarkDateTimeSource)resolveMessageStartTime.SourceFragment, resolveMessageStartTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)resolveMessageStartTime.Localization, resolveMessageStartTime.IsVisible);
                    var resolveMessageEndTime = remarkDateTimes.FirstOrDefault(item => item.SourceId == resolveMessageDatabaseModel.Id && item.SourceFragment == (int)RemarkDateTimeSource.ResolveMessageEndTime);
                    RemarkHistoryDateTime resolveMessageEndTimeModel;
                    if (resolveMessageEndTime == null) {
                        // Same repair as for current remarks: a missing end time is created from
                        // the modification time, hidden and inserted.
                        resolveMessageEndTimeModel = new RemarkHistoryDateTime(Guid.NewGuid(), resolveMessageDatabaseModel.Id, RemarkDateTimeSource.ResolveMessageEndTime, modificationDateTimeModel.UtcValue, modificationDateTimeModel.Localization, false);
                        await resolveMessageEndTimeModel.SaveToDatabase(true);
                    }
                    else
                        resolveMessageEndTimeModel = new RemarkHistoryDateTime(resolveMessageEndTime.Id, resolveMessageEndTime.SourceId, (RemarkDateTimeSource)resolveMessageEndTime.SourceFragment, resolveMessageEndTime.UtcValue, (MobileClient.Models.Remark.Enums.TimeLocalization)resolveMessageEndTime.Localization, resolveMessageEndTime.IsVisible);

                    historyResolveMessageModel = new HistoryResolveMessage(resolveMessageDatabaseModel.Id, resolveMessageDatabaseModel.HistoryRemarkId, resolveMessageDatabaseModel.ViewedAt, resolveMessageEndTimeModel, resolveMessageStartTimeModel);
                    foreach (var localization in resolveMessageLocalizations.Where(localization => localization.ResolveMessageHistoryId == resolveMessageDatabaseModel.Id))
                    {
                        var resolveMessageLocalization = new HistoryResolveMessageLocalization(localization.Id, localization.ResolveMessageHistoryId, localization.Culture, localization.Message);
                        historyResolveMessageModel.Localizations.AddOrUpdate(resolveMessageLocalization.Id, resolveMessageLocalization);
                    }
                }
                
                // ShowStatusFirst exists only on history entries and is passed straight through.
                var remark = new HistoryRemark(remarkDatabaseModel.HistoryId, remarkDatabaseModel.RemarkId, remarkDatabaseModel.RegistrationId, 
                    remarkDatabaseModel.ViewedAt, remarkDatabaseModel.LastUpdate, receiptDateTimeModel, modificationDateTimeModel, statusUpdateModel, historyResolveMessageModel, remarkDatabaseModel.ShowStatusFirst);
                
                foreach (var localization in remarkLocalizations.Where(localization => localization.HistoryRemarkId == remarkDatabaseModel.HistoryId)) {
                    var remarkLocalization = new HistoryRemarkLocalization(localization.Id, localization.HistoryRemarkId, localization.Culture, localization.Reason, localization.Message);
                    remark.Localizations.AddOrUpdate(remarkLocalization.Id, remarkLocalization);
                }

                // Categories are keyed by CategoryId. Each category's localizations are matched by
                // CategoryHistoryId, not CategoryId.
                foreach (var remarkCategoryDatabaseModel in remarkCategories.Where(restriction => restriction.HistoryRemarkId == remarkDatabaseModel.HistoryId)) {
                    var remarkCategory = new HistoryRemarkCategory(remarkCategoryDatabaseModel.CategoryHistoryId, remarkCategoryDatabaseModel.HistoryRemarkId,
                        remarkCategoryDatabaseModel.CategoryId);

                    foreach (var categoryLocalization in remarkCategoryLocalizations
                        .Where(categoryLocalization => categoryLocalization.CategoryHistoryId == remarkCategoryDatabaseModel.CategoryHistoryId)) {
                        var remarkCategoryLocalization = new RemarkHistoryCategoryLocalization(categoryLocalization.Id,
                            categoryLocalization.CategoryHistoryId, categoryLocalization.Culture, categoryLocalization.Caption);
                        
                        remarkCategory.Localizations.AddOrUpdate(remarkCategoryLocalization.Id, remarkCategoryLocalization);
                    }
                    
                    remark.Categories.AddOrUpdate(remarkCategory.CategoryId, remarkCategory);
                }

                // InitializeCache already loads settings before history, so this only runs when
                // the history loader is called on its own.
                if (Remarks.Settings == null)
                    await LoadRemarksSettingsAsync();
                
                // The offset is read through DatabaseFactory.CurrentDatabase() rather than from
                // this instance's Remarks. With no settings for the registration it is 14 days. An
                // offset of 30 makes IsExpired receive a 30-day TimeSpan.
                var historyItemExpirationDays = DatabaseFactory.CurrentDatabase().Remarks.Settings.TryGetValue(remarkDatabaseModel.RegistrationId, out var remarksSettings) ? 
                    remarksSettings.HistoryExpirationOffset : 14;
                // Invalid and expired entries are removed from the database after being fully
                // built, so they never enter History.
                if (!remarkRegistrationValid || remark.IsExpired(TimeSpan.FromDays(historyItemExpirationDays))) {
                    await remark.RemoveFromDatabase();
                    continue;
                }
                
                Remarks.History.AddOrUpdate(remark.HistoryId, remark);
            }

            Remarks.AddHistoryEventHandler();
        }

        /// <summary>
        /// Settings are keyed by registration id. Rows whose registration is no longer valid are
        /// deleted.
        /// </summary>
        public async Task LoadRemarksSettingsAsync(bool forceReload = false) {
            if (Remarks?.Settings != null && !forceReload) return;
            
            if (Remarks == null) Remarks = new Models.Remarks { Settings = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarksSettings>() };
            else if (Remarks.Settings == null) Remarks.Settings = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarksSettings>();
            else {
                Remarks.RemoveRemarksSettingsEventHandler();
                Remarks.Settings.Clear();
            }

            var remarksSettings = await _database.Table<RemarksSettingsDatabaseModel>().ToArrayAsync();
            foreach (var remarksSetting in remarksSettings) {
                if (!await IsValidRegistrationId(remarksSetting.RegistrationId)) {
                    await RemoveAsync(remarksSetting);
                    continue;
                }
                
                Remarks.Settings.AddOrUpdate(remarksSetting.RegistrationId, new RemarksSettings(remarksSetting.RegistrationId, remarksSetting.HistoryExpirationOffset));
            }

            Remarks.AddRemarksSettingsEventHandler();
        }

        /// <summary>
        /// Rebuilds the category tree. Only categories and groups whose ParentId is the empty
        /// string become top-level entries, and everything else is reached through
        /// GetCategoryGroups' recursion. Items whose parent chain never reaches a top-level group
        /// are not loaded.
        /// </summary>
        public async Task LoadCategorizationHierarchyAsync(bool forceReload = false) {
            if (Categorizations?.Hierarchy != null && !forceReload) return;
            
            if (Categorizations == null) Categorizations = new Models.Categorizations { Hierarchy = new DatabaseObjectConcurrentObservableDictionary<string, Models.Categorization>() };
            else if (Categorizations.Hierarchy == null) Categorizations.Hierarchy = new DatabaseObjectConcurrentObservableDictionary<string, Models.Categorization>();
            else {
                Categorizations.RemoveHierarchyEventHandler();
                Categorizations.Hierarchy.Clear();
            }
            
            var categoryGroupEntries = await _database.Table<CategoryGroupDatabaseModel>().ToArrayAsync();
            var categoryGroupLocalizationEntries = await _database.Table<CategoryGroupLocalizationDatabaseModel>().ToArrayAsync();
            var categoryEntries = await _database.Table<CategoryDatabaseModel>().ToArrayAsync();
            var categoryLocalizationEntries = await _database.Table<CategoryLocalizationDatabaseModel>().ToArrayAsync();

            // Top-level categories are those with no group, meaning ParentId equals String.Empty.
            // A null ParentId does not match.
            var categories = GetCategories(categoryEntries, categoryLocalizationEntries, String.Empty);
            foreach (var category in categories) {
                // Registration validity is checked only on top-level items, and nested categories
                // and subgroups are kept or removed together with their top-level group. Top-level
                // categories and groups share one dictionary keyed by string id.
                if (!await IsValidRegistrationId(category.RegistrationId)) {
                    await category.RemoveFromDatabase();
                    continue;
                }
                
                Categorizations.Hierarchy.AddOrUpdate(category.Id, category);
            }

            var categoryGroups = GetCategoryGroups(categoryGroupEntries, categoryEntries, categoryGroupLocalizationEntries, categoryLocalizationEntries, String.Empty);
            foreach (var categoryGroup in categoryGroups) {
                if (!await IsValidRegistrationId(categoryGroup.RegistrationId)) {
                    await categoryGroup.RemoveFromDatabase();
                    continue;
                }
                
                Categorizations.Hierarchy.AddOrUpdate(categoryGroup.Id, categoryGroup);
            }
            
            Categorizations.AddHierarchyEventHandler();
        }

        /// <summary>
        /// Subscriptions are keyed by CategoryId, so at most one subscription per category is
        /// cached. Invalid ones are deleted.
        /// </summary>
        public async Task LoadCategorySubscriptionsAsync(bool forceReload = false) {
            if (Categorizations?.CategorySubscriptions != null && !forceReload) return;
            
            if (Categorizations == null) Categorizations = new Models.Categorizations { CategorySubscriptions = new DatabaseObjectConcurrentObservableDictionary<string, Models.CategorySubscription>() };
            else if (Categorizations.CategorySubscriptions == null) Categorizations.CategorySubscriptions = new DatabaseObjectConcurrentObservableDictionary<string, Models.CategorySubscription>();
            else {
                Categorizations.RemoveCategorySubscriptionsEventHandler();
                Categorizations.CategorySubscriptions.Clear();
            }

            var categorySubscriptionEntries = await _database.Table<CategorySubscriptionDatabaseModel>().ToArrayAsync();
            foreach (var categorySubscription in categorySubscriptionEntries) {
                if (!await IsValidRegistrationId(categorySubscription.RegistrationId)) {
                    await RemoveAsync(categorySubscription);
                    continue;
                }
                
                Categorizations.CategorySubscriptions.AddOrUpdate(
                    categorySubscription.CategoryId,
                    new Models.CategorySubscription(
                        categorySubscription.CategoryId, 
                        categorySubscription.RegistrationId,
                        categorySubscription.IsForced,
                        (CategorySubscriptionSource)categorySubscription.Source
                    )
                );
            }
            
            Categorizations.AddCategorySubscriptionsEventHandler();
        }

        /// <summary>
        /// Categorization settings are keyed by registration id. Invalid ones are deleted.
        /// </summary>
        public async Task LoadCategorizationSettingsAsync(bool forceReload = false) {
            if (Categorizations?.Settings != null && !forceReload) return;
            
            if (Categorizations == null) Categorizations = new Models.Categorizations { Settings = new DatabaseObjectConcurrentObservableDictionary<Guid, Models.CategorizationSetting>() };
            else if (Categorizations.Settings == null) Categorizations.Settings = new DatabaseObjectConcurrentObservableDictionary<Guid, Models.CategorizationSetting>();
            else {
                Categorizations.RemoveSettingsEventHandler();
                Categorizations.Settings.Clear();
            }

            var categorizationSettingEntries = await _database.Table<CategorizationSettingDatabaseModel>().ToArrayAsync();
            foreach (var categorizationSetting in categorizationSettingEntries) {
                if (!await IsValidRegistrationId(categorizationSetting.RegistrationId)) {
                    await RemoveAsync(categorizationSetting);
                    continue;
                }
                
                Categorizations.Settings.AddOrUpdate(
                    categorizationSetting.RegistrationId,
                    new Models.CategorizationSetting(
                        categorizationSetting.RegistrationId, 
                        categorizationSetting.LastHierarchySynchronizationTimestamp,
                        categorizationSetting.StatusDeterminationTimestamp
                    )
                );
            }

            Categorizations.AddSettingsEventHandler();
        }
        
        /// <summary>
        /// Not filtered by registration. Every stored entry is a candidate, up to the limit below.
        /// </summary>
        public async Task LoadErrorLogAsync(bool forceReload = false) {
            if (ErrorLog != null && !forceReload) return;

            var errorLogDatabaseModels = await _database.Table<ErrorLogDatabaseModel>().ToArrayAsync();

            if (ErrorLog == null) ErrorLog = new Models.ErrorLog();
            else {
                ErrorLog.RemoveEventHandler();
                ErrorLog.Clear();
            }

            // Load at most 1000 entries from the database
            var orderedDatabaseModels = errorLogDatabaseModels.OrderBy(entry => entry.Time);
            // After ascending ordering by Time, Take(1000) keeps the 1000 oldest entries. Rows
            // beyond that stay in the database but are not cached.
            var databaseModels = orderedDatabaseModels.Take(1000);
            foreach (var databaseModel in databaseModels) {
                // Version.Parse throws if a stored AppVersion is malformed. The cast to LogLevel
                // is unchecked.
                ErrorLog.Items.AddOrUpdate(databaseModel.Id, new ErrorLogEntry(databaseModel.Id, (LogLevel) databaseModel.LogLevel, 
                    databaseModel.Time, databaseModel.PriradexId, Version.Parse(databaseModel.AppVersion), databaseModel.ExceptionType, 
                    databaseModel.ExceptionMessage, databaseModel.ExceptionObject));
            }

            ErrorLog.AddEventHandler();
        }

        /// <summary>
        /// Scheduled notifications are keyed by their int id. A row is deleted if its registration
        /// is invalid or its DueDate is not in the future, checked against DateTime.UtcNow, so
        /// DueDate is treated as UTC.
        /// </summary>
        public async Task LoadScheduledNotificationsAsync(bool forceReload = false) {
            if (Notifications?.ScheduledNotifications != null && !forceReload) return;
            
            if (Notifications == null) Notifications = new Models.Notifications { ScheduledNotifications = new DatabaseObjectConcurrentObservableDictionary<int, ScheduledNotification>() };
            else if (Notifications.ScheduledNotifications == null) Notifications.ScheduledNotifications = new DatabaseObjectConcurrentObservableDictionary<int, ScheduledNotification>();
            else {
                Notifications.RemoveScheduledNotificationsEventHandler();
                Notifications.ScheduledNotifications.Clear();
            }
            
            var scheduledNotificationDatabaseModels = await _database.Table<ScheduledNotificationDatabaseModel>().ToArrayAsync();

            foreach (var scheduledNotificationDatabaseModel in scheduledNotificationDatabaseModels) {
                if (!await IsValidRegistrationId(scheduledNotificationDatabaseModel.RegistrationId) || scheduledNotificationDatabaseModel.DueDate <= DateTime.UtcNow) {
                    await RemoveAsync(scheduledNotificationDatabaseModel);
                    continue;
                }

                Guid? statusIdGuid;
                // An empty or unparseable StatusId becomes null instead of throwing.
                if (!Guid.TryParse(scheduledNotificationDatabaseModel.StatusId, out var statusIdGuidValue)) statusIdGuid = null;
                else statusIdGuid = statusIdGuidValue;
                
                Notifications.ScheduledNotifications.AddOrUpdate(
                    scheduledNotificationDatabaseModel.Id,
                    new ScheduledNotification(
                        scheduledNotificationDatabaseModel.Id, 
                        scheduledNotificationDatabaseModel.RegistrationId, 
                        scheduledNotificationDatabaseModel.RemarkId,
                        statusIdGuid,
                        scheduledNotificationDatabaseModel.DueDate,
                        scheduledNotificationDatabaseModel.Message, 
                        scheduledNotificationDatabaseModel.Title,
                        (NotificationRemarkStatusType)scheduledNotificationDatabaseModel.RemarkStatusType
                    )
                );
            }

            Notifications.AddScheduledNotificationsEventHandler();
        }

        /// <summary>
        /// Same create-defaults-then-reload pattern as LoadApplicationSettingsAsync. Settings is a
        /// single object rather than a dictionary, so a reload replaces it without detaching any
        /// handler.
        /// </summary>
        public async Task LoadNotificationSettingsAsync(bool forceReload = false) {
            if (Notifications?.Settings != null && !forceReload) return;
            
            // Creates the container without ScheduledNotifications when settings load first.
            // InitializeCache loads scheduled notifications before this.
            if (Notifications == null) Notifications = new Models.Notifications();

            var notificationSettingsDatabaseModel = await _database.Table<NotificationSettingsDatabaseModel>().FirstOrDefaultAsync();
            if (notificationSettingsDatabaseModel == null) {
                Notifications.Settings = NotificationSettings.CreateWithDefaultValuesAsync();
                await Notifications.Settings.SaveToDatabase(true);
                await LoadNotificationSettingsAsync(true);
                return;
            }
            
            Notifications.Settings = new NotificationSettings(notificationSettingsDatabaseModel.Id, notificationSettingsDatabaseModel.UseVibration, 
                notificationSettingsDatabaseModel.UseSound, notificationSettingsDatabaseModel.UseLight, notificationSettingsDatabaseModel.LightColor,
                (PushNotificationTagRegistrationService) notificationSettingsDatabaseModel.PushNotificationTagRegistrationService,
                notificationSettingsDatabaseModel.NativePushNotificationServiceRegistrationId,
                notificationSettingsDatabaseModel.RegisteredNativePushNotificationServiceRegistrationId);
        }
        
        /// <summary>
        /// Keeps a confirmation only if its RemarkId still exists in the remark or history table
        /// and its registration is valid. The tables are read from the database, not the caches, so
        /// rows deleted by the earlier loaders already count as gone.
        /// </summary>
        public async Task LoadRemarkConfirmationsAsync(bool forceReload = false) {
            if (Remarks?.Confirmations != null && !forceReload) return;
            
            // Only the Confirmations dictionary is created or cleared here.
            if (Remarks == null) Remarks = new Models.Remarks { Confirmations = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkConfirmation>() };
            else if (Remarks.Confirmations == null) Remarks.Confirmations = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkConfirmation>();
            else {
                Remarks.RemoveRemarksConfirmationsEventHandler();
                Remarks.Confirmations.Clear();
            }
            
            var remarkConfirmations = await _database.Table<RemarkConfirmationDatabaseModel>().ToArrayAsync();
            var remarks = await _database.Table<RemarkDatabaseModel>().ToArrayAsync();
            var historyRemarks = await _database.Table<RemarkHistoryDatabaseModel>().ToArrayAsync();
            // History rows contribute their original RemarkId, so a confirmation survives after
            // its remark has moved into history.
            var remarkIds = new HashSet<Guid>();
            
            foreach (var remark in remarks) {
                remarkIds.Add(remark.RemarkId);
            }
            
            foreach (var historyRemark in historyRemarks) {
                remarkIds.Add(historyRemark.RemarkId);
            }
            
            // Per-registration validity cache, the same as in the remark loaders.
            var validatedRegistrationIds = new Dictionary<Guid, bool>();

            foreach (var remarkConfirmation in remarkConfirmations) {
                if (!validatedRegistrationIds.TryGetValue(remarkConfirmation.RegistrationId, out var remarkConfirmationRegistrationValid)) {
                    remarkConfirmationRegistrationValid = await IsValidRegistrationId(remarkConfirmation.RegistrationId);
                    validatedRegistrationIds.Add(remarkConfirmation.RegistrationId, remarkConfirmationRegistrationValid);
                }
                
                // Check if remark is valid and don't add it to the remark list
                if (!remarkIds.Contains(remarkConfirmation.RemarkId) || !remarkConfirmationRegistrationValid) {
                    await RemoveAsync(remarkConfirmation);
                    continue;
                }

                Guid? fragmentIdGuid;
                // Migrated rows carry an empty FragmentId, which becomes null here. Any other
                // non-Guid value also becomes null.
                if (!Guid.TryParse(remarkConfirmation.FragmentId, out var remarkFragmentIdGuidValue)) fragmentIdGuid = null;
                else fragmentIdGuid = remarkFragmentIdGuidValue;
                
                Remarks.Confirmations.AddOrUpdate(remarkConfirmation.Id, new RemarkConfirmation(
                    remarkConfirmation.Id, 
                    remarkConfirmation.RegistrationId, 
                    remarkConfirmation.RemarkId, 
                    (RemarkFragmentType)remarkConfirmation.FragmentType, 
                    fragmentIdGuid,
                    (MobileClient.Models.Remark.Enums.ConfirmationState)remarkConfirmation.State, 
                    (MobileClient.Models.Remark.Enums.ConfirmationType)remarkConfirmation.Type,
                    remarkConfirmation.AffectedTimestamp,
                    remarkConfirmation.DisplayedTimestamp,
                    remarkConfirmation.ReadTimestamp
                ));
            }
            
            Remarks.AddRemarksConfirmationsEventHandler();
        }

        /// <summary>
        /// isNew selects an insert or an update of the row with the object's primary key. The
        /// semaphore is released in finally, so a failed write does not leave it held.
        /// </summary>
        public virtual async Task SaveAsync<T>(T value, bool isNew) {
            await SemaphoreSlim.WaitAsync();
            try {
                if (isNew) await _database.InsertAsync(value);
                else await _database.UpdateAsync(value);
            }
            finally {
                SemaphoreSlim.Release();
            }
        }
        
        /// <summary>
        /// sqlite-net deletes by the object's primary key. Loaders call this for each invalid row,
        /// so each deletion takes and releases the semaphore separately.
        /// </summary>
        public virtual async Task RemoveAsync<T>(T value) {
            await SemaphoreSlim.WaitAsync();
            try {
                await _database.DeleteAsync(value);
            }
            finally {
                SemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns only the categories whose ParentId equals parentId, with their localizations
        /// attached. It does not recurse. GetCategoryGroups calls it once per group to fill that
        /// group's categories.
        /// </summary>
        private IEnumerable<Category> GetCategories(IEnumerable<CategoryDatabaseModel> categoryDatabaseModels,
            CategoryLocalizationDatabaseModel[] localizations, string parentId) {
            var result = new List<Category>();

            foreach (var category in categoryDatabaseModels.Where(category => category.ParentId == parentId)) {
                var categoryModel = new Category(category.Id, category.RegistrationId, category.ParentId,
                    category.CreatedOn, category.UpdatedOn, category.Hidden);
            
                foreach (var localization in localizations.Where(localization => localization.SourceId == category.Id)) {
                    categoryModel.Localizations.AddOrUpdate(localization.Id, new CategoryLocalization(localization.Id,
                        localization.SourceId, localization.Culture, localization.Caption, localization.Description));
                }
            
                // The handler is attached only after the localizations are added, so filling them
                // does not trigger it.
                categoryModel.AddEventHandler();
            
                result.Add(categoryModel);
            }

            return result;
        }

        /// <summary>
        /// Builds the groups under parentId, then recurses into each group's id to fill its
        /// categories and subgroups. For example, root group G with a category C and a group S
        /// whose ParentId is G.Id yields G.Categories = {C} and G.SubGroups = {S}. S is filled by a
        /// further recursive call. Each level rescans the full input arrays.
        /// </summary>
        private IEnumerable<CategoryGroup> GetCategoryGroups(IEnumerable<CategoryGroupDatabaseModel> categoryGroupDatabaseModels,
            IEnumerable<CategoryDatabaseModel> categoryDatabaseModels, CategoryGroupLocalizationDatabaseModel[] categoryGroupLocalizationDatabaseModels, 
            CategoryLocalizationDatabaseModel[] categoryLocalizationDatabaseModels, string parentId) {

            var result = new List<CategoryGroup>();

            foreach (var categoryGroupItem in categoryGroupDatabaseModels.Where(categoryGroup => categoryGroup.ParentId == parentId)) {
                var categoryGroupModel = new CategoryGroup(categoryGroupItem.Id, categoryGroupItem.RegistrationId,
                    categoryGroupItem.ParentId, categoryGroupItem.CreatedOn, categoryGroupItem.UpdatedOn);

                foreach (var localization in categoryGroupLocalizationDatabaseModels.Where(localization => localization.SourceId == categoryGroupItem.Id)) {
                    categoryGroupModel.Localizations.AddOrUpdate(localization.Id,
                        new CategoryGroupLocalization(localization.Id, localization.SourceId, localization.Culture,
                            localization.Caption, localization.Description));
                }

                // Categories are matched by the group's id.
                foreach (var category in GetCategories(categoryDatabaseModels, categoryLocalizationDatabaseModels, categoryGroupModel.Id))
                {
                    categoryGroupModel.Categories.AddOrUpdate(category.Id, category);
                }

                // Recursion stops at groups that no other group names as parent.
                foreach (var subGroup in GetCategoryGroups(categoryGroupDatabaseModels, categoryDatabaseModels, categoryGroupLocalizationDatabaseModels,
                             categoryLocalizationDatabaseModels, categoryGroupModel.Id)) {
                    categoryGroupModel.SubGroups.AddOrUpdate(subGroup.Id, subGroup);
                }
                
                // Attached after categories, subgroups and localizations are filled, matching
                // GetCategories.
                categoryGroupModel.AddEventHandler();

                result.Add(categoryGroupModel);
            }

            return result;
        }

        /// <summary>
        /// Queries the registration table directly rather than the RemarkGroupRegistrations cache,
        /// so it works before that cache is loaded. Returns false when no row exists or the row's
        /// status is Removed.
        /// </summary>
        private async Task<bool> IsValidRegistrationId(Guid registrationId) {
            var remarkGroupRegistrationDatabaseModel = await _database.Table<RemarkGroupRegistrationDatabaseModel>().FirstOrDefaultAsync(item => item.RegistrationId == registrationId);
            return remarkGroupRegistrationDatabaseModel != null &&
                   remarkGroupRegistrationDatabaseModel.RegistrationStatus !=
                   (int) Registration.Enums.RegistrationStatus.Removed;
        }
    }
}
