/*
 * Delegates mail and text sharing to the platform IShare implementation that DependencyService
 * resolves anew on every call.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class Share : IShare
    {
        public static Share Instance = new Share();

        public void SendMail(string[] to, string subject, string body)
        {
            DependencyService.Get<IShare>().SendMail(to, subject, body);
        }

        /// <summary>
        /// Same as the three-argument overload but also forwards the cc recipients.
        /// </summary>
        public void SendMail(string[] to, string subject, string body, string[] cc)
        {
            DependencyService.Get<IShare>().SendMail(to, subject, body, cc);
        }

        /// <summary>
        /// Awaited so platform failures propagate to the caller.
        /// </summary>
        public async Task ShareText(string text)
        {
            await DependencyService.Get<IShare>().ShareText(text);
        }
    }
}
