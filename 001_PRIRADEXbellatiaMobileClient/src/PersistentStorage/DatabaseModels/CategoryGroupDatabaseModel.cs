/*
 * Category group table row, adding no columns to the inherited categorization set.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("CategoryGroups")]
  public class CategoryGroupDatabaseModel : CategorizationDatabaseModel
  {
  }
}
