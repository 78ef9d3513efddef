/*
 * Contract with a single asynchronous Reset call that takes no parameters.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces {
	public interface IResetable {
		Task Reset();
	}
}
