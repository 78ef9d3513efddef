/*
 * Localized caption and description rows for categories, with every column inherited.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CategoryLocalizations")]
  public class CategoryLocalizationDatabaseModel : CategorizationLocalizationDatabaseModel
  {
  }
}
