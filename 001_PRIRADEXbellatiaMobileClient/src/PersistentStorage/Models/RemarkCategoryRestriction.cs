/*
 * Persists a single link between a remark id and a category id string. Any raised property change
 * rewrites the row as an update, and save and remove each build a fresh database model from the
 * current fields.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class RemarkCategoryRestriction : NotifyProperty, IDatabaseObject
    {
        #region Members

        private Guid _id;
        private Guid _remarkId;

        private string _categoryId;

        #endregion

        #region Properties

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                NotifyIf(_id != value, () => _id = value);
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
        public string CategoryId
        {
            get
            {
                return _categoryId;
            }
            set
            {
                NotifyIf(_categoryId != value, () => _categoryId = value);
            }
        }

        #endregion

        #region Constructors

        public RemarkCategoryRestriction(Guid id, Guid remarkId, string categoryId)
        {
            _id = id;
            _remarkId = remarkId;
            _categoryId = categoryId;

            // The save runs as an async lambda with isNew false, so PropertyChanged returns before
            // the write finishes. Inserts happen only through an explicit SaveToDatabase(true),
            // such as the Remark collection's ItemAdded handler.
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
            await DatabaseFactory.CurrentDatabase().RemoveAsync<RemarkCategoryRestrictionDatabaseModel>(GenerateDatabaseModel());
        }

        #endregion

        #region Methods - Model Conversion

        /// <summary>
        /// The row is identified by the current _id, so changing Id through its setter saves under
        /// the new id and leaves any row under the old id in place.
        /// </summary>
        private RemarkCategoryRestrictionDatabaseModel GenerateDatabaseModel()
        {
            return new RemarkCategoryRestrictionDatabaseModel
            {
                Id = _id,
                RemarkId = _remarkId,
                CategoryId = _categoryId
            };
        }

        #endregion
    }
}
