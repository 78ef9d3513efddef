/*
 * Category table row: the inherited categorization columns plus a Hidden flag.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("Categories")]
  public class CategoryDatabaseModel : CategorizationDatabaseModel
  {
    [Column("Hidden")]
    public bool Hidden { get; set; }
  }
}
