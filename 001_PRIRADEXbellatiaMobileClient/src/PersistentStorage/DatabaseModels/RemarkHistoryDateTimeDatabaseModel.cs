/*
 * Date-time values for history remarks; every column is inherited.
 */
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("RemarkHistoryDateTimes")]
  public class RemarkHistoryDateTimeDatabaseModel : RemarkDateTimeBaseDatabaseModel
  {
  }
}
