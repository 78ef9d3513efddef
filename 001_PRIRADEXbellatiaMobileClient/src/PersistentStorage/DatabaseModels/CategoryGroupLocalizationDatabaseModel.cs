/*
 * Localized caption and description rows for category groups, using only inherited columns.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CategoryGroupLocalizations")]
  public class CategoryGroupLocalizationDatabaseModel : CategorizationLocalizationDatabaseModel
  {
  }
}
