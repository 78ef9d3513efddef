/*
 * Contract exposing a single asynchronous Parse call that takes no arguments.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface IManagedConfiguration {
		Task Parse();
	}
}
