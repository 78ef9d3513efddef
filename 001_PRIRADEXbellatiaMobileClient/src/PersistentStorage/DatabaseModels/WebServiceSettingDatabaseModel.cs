/*
 * Maps one row of the SQLite WebServiceSettings table, holding a sync timestamp,
 * reading-confirmation URL and stored app version for a registration.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
    [Table("WebServiceSettings")]
    public class WebServiceSettingDatabaseModel
    {
        /// <summary>
        /// As primary key, each registration id has at most one settings row.
        /// </summary>
        [PrimaryKey, Column("RegistrationId")]
        public Guid RegistrationId { get; set; }

        [Column("LastServiceSynchronizationTimestamp")]
        public DateTime LastServiceSynchronizationTimestamp { get; set; }

        [Column("ReadingConfirmationUrl")]
        public string ReadingConfirmationUrl { get; set; }

        [Column("StoredAppVersion")]
        public string StoredAppVersion { get; set; }
    }
}
