/*
 * Opens Android send intents from shared code. It can start an e-mail draft with recipients, copy
 * list, subject and body, or share plain text through the system chooser.
 */
using System;
using Android.App;
using Android.Content;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.Share))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class Share : IShare
    {
        public void SendMail(string[] to, string subject, string body)
        {
            // Passes null for the copy list.
            SendMail(to, subject, body, null);
        }

        public void SendMail(string[] to, string subject, string body, string[] cc)
        {
            var activity = AndroidConstants.Activity;
            var intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraEmail, to);
            intent.PutExtra(Intent.ExtraCc, cc);
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, body);
            // The rfc822 type narrows the targets to apps that handle e-mail.
            intent.SetType("message/rfc822");

            // A failure to start, such as when no mail app is installed, is logged rather than
            // thrown.
            try
            {
                activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, "A819");
            }
        }

        public Task ShareText(string text)
        {
            // Null or blank text returns at once without opening anything.
            if (string.IsNullOrWhiteSpace(text))
            {
                return Task.CompletedTask;
            }

            var activity = AndroidConstants.Activity;
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);
            // The chooser, which has an empty title, lets the user pick the target app each time.
            // NewTask is added on top of ClearTop.
            var chooserIntent = Intent.CreateChooser(intent, string.Empty);
            chooserIntent.SetFlags(ActivityFlags.ClearTop);
            chooserIntent.AddFlags(ActivityFlags.NewTask);

            activity.StartActivity(chooserIntent);

            return Task.CompletedTask;
        }
    }
}
