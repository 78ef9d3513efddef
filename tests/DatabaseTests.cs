/*
 * Checks that application settings survive closing and reopening a database file. A temporary
 * database is made the current one, two settings are saved, and the file is closed; a fresh
 * Database on the same path must then reload both values.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using Xunit;

namespace PRIRADEX.bellatia.MobileClient.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which keeps the shared DatabaseFactory
    /// setting from being changed by another test midway.
    /// </summary>
    [Collection("DatabaseFactory")]
    public class DatabaseTests
    {
        [Fact]
        public async Task ApplicationSettingsAreStoredAndReloaded()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            var database = new Database(path);
            DatabaseFactory.CurrentDatabase = () => database;

            await database.LoadApplicationSettingsAsync();
            database.ApplicationSettings.Theme = ThemeType.DarkBlue;
            database.ApplicationSettings.ApplicationLanguage = "de";
            await database.ApplicationSettings.SaveToDatabase(false);
            await database.CloseAsync();

            var reopened = new Database(path);
            await reopened.LoadApplicationSettingsAsync();

            Assert.Equal(ThemeType.DarkBlue, reopened.ApplicationSettings.Theme);
            Assert.Equal("de", reopened.ApplicationSettings.ApplicationLanguage);
        }
    }
}
