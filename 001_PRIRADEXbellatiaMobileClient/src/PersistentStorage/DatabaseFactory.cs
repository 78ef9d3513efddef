/*
 * Lazily opens one shared database file in the local application data folder and hands it out
 * through a settable delegate, which callers can replace to supply another database.
 */
using System;
using System.IO;
using SQLite;
using Environment = System.Environment;

using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage
{
    public class DatabaseFactory
    {
        private static IDatabase _instance;

        static IDatabase GetCurrentDatabase()
        {
            // Only the first call builds the instance; later calls return that same object.
            if (_instance == null)
            {
                _instance = new Database(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "awsmcdb.db3"));
            }
            return _instance;
        }

        /// <summary>
        /// Defaults to the lazy getter; assigning a new function redirects every later lookup.
        /// </summary>
        public static Func<IDatabase> CurrentDatabase { get; set; } = GetCurrentDatabase;
    }
}
