/*
 * Maps date-time values for current remarks; every column comes from the base.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkDateTimes")]
  public class RemarkDateTimeDatabaseModel : RemarkDateTimeBaseDatabaseModel
  {
  }
}
