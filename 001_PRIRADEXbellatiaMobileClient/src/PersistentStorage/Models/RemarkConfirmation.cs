/*
 * Stores one confirmation record for a remark and a fragment of it, holding its state, type and up
 * to three timestamps, and mirrors it into a database row. The constructor turns DateTime.MinValue
 * timestamps into null, and GenerateDatabaseModel turns null back into DateTime.MinValue. This
 * lets the row use non-nullable columns while the model uses null for "not set". Any raised
 * property change rewrites the row as an update, while SaveToDatabase and RemoveFromDatabase each
 * build a fresh database model from the current fields. Enums are stored as ints and FragmentId as
 * a string.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class RemarkConfirmation : NotifyProperty, IDatabaseObject
    {
        #region Members

        private Guid _id;
        private Guid _registrationId;
        private Guid _remarkId;
        private RemarkFragmentType _fragmentType;
        private Guid? _fragmentId;
        private ConfirmationState _state;
        private ConfirmationType _type;
        private DateTime? _affectedTimestamp;
        private DateTime? _displayedTimestamp;
        private DateTime? _readTimestamp;

        #endregion

        #region Properties

        /// <summary>
        /// Id is read-only after construction, so the row this object writes to always stays the
        /// same.
        /// </summary>
        public Guid Id => _id;

        public Guid RegistrationId
        {
            get
            {
                return _registrationId;
            }
            set
            {
                NotifyIf(_registrationId != value, () => _registrationId = value);
            }
        }

        public Guid RemarkId
        {
            get
            {
                return _remarkId;
            }
            set
            {
                NotifyIf(_remarkId != value, () => _remarkId = value);
            }
        }

        public RemarkFragmentType FragmentType
        {
            get
            {
                return _fragmentType;
            }
            set
            {
                NotifyIf(_fragmentType != value, () => _fragmentType = value);
            }
        }

        public Guid? FragmentId
        {
            get
            {
                return _fragmentId;
            }
            set
            {
                NotifyIf(_fragmentId != value, () => _fragmentId = value);
            }
        }

        public ConfirmationState State
        {
            get
            {
                return _state;
            }
            set
            {
                NotifyIf(_state != value, () => _state = value);
            }
        }

        public ConfirmationType Type
        {
            get
            {
                return _type;
            }
            set
            {
                NotifyIf(_type != value, () => _type = value);
            }
        }

        public DateTime? AffectedTimestamp
        {
            get
            {
                return _affectedTimestamp;
            }
            set
            {
                NotifyIf(_affectedTimestamp != value, () => _affectedTimestamp = value);
            }
        }

        public DateTime? DisplayedTimestamp
        {
            get
            {
                return _displayedTimestamp;
            }
            set
            {
                NotifyIf(_displayedTimestamp != value, () => _displayedTimestamp = value);
            }
        }

        public DateTime? ReadTimestamp
        {
            get
            {
                return _readTimestamp;
            }
            set
            {
                NotifyIf(_readTimestamp != value, () => _readTimestamp = value);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Each of the three timestamps is normalized on its own. For example, a readTimestamp of
        /// DateTime.MinValue becomes null, while the other two keep the values they were given.
        /// </summary>
        public RemarkConfirmation(Guid id, Guid registrationId, Guid remarkId, RemarkFragmentType remarkFragmentType, Guid? remarkFragmentId, ConfirmationState readingConfirmationState, ConfirmationType readingConfirmationType, DateTime? affectedTimestamp, DateTime? displayedTimestamp, DateTime? readTimestamp)
        {
            _id = id;
            _registrationId = registrationId;
            _remarkId = remarkId;
            _fragmentType = remarkFragmentType;
            _fragmentId = remarkFragmentId;
            _state = readingConfirmationState;
            _type = readingConfirmationType;
            _affectedTimestamp = affectedTimestamp == DateTime.MinValue ? null : affectedTimestamp;
            _displayedTimestamp = displayedTimestamp == DateTime.MinValue ? null : displayedTimestamp;
            _readTimestamp = readTimestamp == DateTime.MinValue ? null : readTimestamp;

            // The async lambda means the setters do not wait for the write, and each raised change
            // saves with isNew false. Creating the row therefore needs an explicit
            // SaveToDatabase(true).
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        #endregion

        #region Methods

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync<RemarkConfirmationDatabaseModel>(GenerateDatabaseModel());
        }

        #endregion

        #region Methods - Model Conversion

        /// <summary>
        /// Converts the model into its storage form. Enums are cast to int, so the stored numbers
        /// follow the enum declarations. Null timestamps are written as DateTime.MinValue, which
        /// the constructor maps back to null.
        /// </summary>
        private RemarkConfirmationDatabaseModel GenerateDatabaseModel()
        {
            var databaseModel = new RemarkConfirmationDatabaseModel
            {
                Id = _id,
                RegistrationId = _registrationId,
                RemarkId = _remarkId,
                FragmentType = (int)_fragmentType,
                FragmentId = _fragmentId != null ? _fragmentId.ToString() : string.Empty,
                State = (int)_state,
                Type = (int)_type,
                AffectedTimestamp = _affectedTimestamp ?? DateTime.MinValue,
                DisplayedTimestamp = _displayedTimestamp ?? DateTime.MinValue,
                ReadTimestamp = _readTimestamp ?? DateTime.MinValue
            };

            return databaseModel;
        }

        #endregion
    }
}
