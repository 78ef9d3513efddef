/*
 * Contract for objects that save themselves, flagged new or not, or remove themselves.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces {
	public interface IDatabaseObject {
		Task SaveToDatabase(bool isNew);

		Task RemoveFromDatabase();
	}
}
