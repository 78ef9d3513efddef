/*
 * Contract for sending mail to recipients, optionally with cc addresses, and for sharing text
 * asynchronously.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface IShare {
		void SendMail(string[] to, string subject, string body);

		void SendMail(string[] to, string subject, string body, string[] cc);

		Task ShareText(string text);
	}
}
