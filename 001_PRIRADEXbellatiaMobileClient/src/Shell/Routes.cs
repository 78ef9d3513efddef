/*
 * Central table of Shell route names for the app. Each route is a RouteElement created by a static
 * initializer; the remarks and settings subpages point to their section element as Parent so their
 * absolute URIs include the section. The static constructor, which runs once before the first use
 * of any member, registers the pushed detail pages with Xamarin.Forms Routing and then copies the
 * segment names into the string properties.
 */
using PRIRADEX.bellatia.MobileClient.ErrorLog;
using PRIRADEX.bellatia.MobileClient.RemarkDetails;
using PRIRADEX.bellatia.MobileClient.Registration.Code;
using PRIRADEX.bellatia.MobileClient.Registration.Details;
using PRIRADEX.bellatia.MobileClient.Registration.Email;
using PRIRADEX.bellatia.MobileClient.Settings.Extended;
using PRIRADEX.bellatia.MobileClient.Settings.AppearanceAndLanguage;
using PRIRADEX.bellatia.MobileClient.Settings.Notifications;
using PRIRADEX.bellatia.MobileClient.Shell.Models;
using PRIRADEX.bellatia.MobileClient.Welcome;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Shell
{
    public static class Routes
    {
        // Absolute routes
        public static string Dashboard { get; }

        public static string Remarks { get; }
        public static string RemarksActive { get; }
        public static string RemarksUnread { get; }
        public static string RemarksUpcoming { get; }
        public static string RemarksHistory { get; }
        public static string RemarksExpired { get; }

        public static string Categories { get; }

        public static string Settings { get; }
        public static string Appearance { get; }
        public static string Notifications { get; }
        public static string Extended { get; }
        
        public static string About { get; }

        public static string Registrations { get; }
        public static string LoginRegistrations { get; }
        public static string Login { get; }

        // Relative routes
        public static RouteElement WelcomeRoute { get; } = new RouteElement("welcome");
        public static RouteElement LoginRoute { get; } = new RouteElement("login");

        public static RouteElement RegistrationsRoute { get; } = new RouteElement("registrations");
        public static RouteElement LoginRegistrationsRoute { get; } = new RouteElement("loginRegistrations");
        public static RouteElement RegistrationDetailsRoute { get; } = new RouteElement("registrationDetails");
        public static RouteElement EmailRoute { get; } = new RouteElement("email");
        public static RouteElement EmailConfirmationRoute { get; } = new RouteElement("confirmation");
        public static RouteElement RegionSelectionRoute { get; } = new RouteElement("regionSelection");
        public static RouteElement CodeRoute { get; } = new RouteElement("code");

        public static RouteElement DashboardRoute { get; } = new RouteElement("dashboard");

        public static RouteElement RemarksRoute { get; } = new RouteElement("remarks");
        public static RouteElement RemarkDetailsRoute { get; } = new RouteElement("remarkDetails");
        /// <summary>
        /// GetAbsoluteRoute() gives "//remarks/active"; with a query pair (id, 5) it gives
        /// "//remarks/active?id=5".
        /// </summary>
        public static RouteElement ActiveRemarksRoute { get; } = new RouteElement("active", RemarksRoute);
        public static RouteElement UpcomingRemarksRoute { get; } = new RouteElement("upcoming", RemarksRoute);
        public static RouteElement UnreadRemarksRoute { get; } = new RouteElement("unread", RemarksRoute);
        public static RouteElement RemarksHistoryRoute { get; } = new RouteElement("history", RemarksRoute);
        public static RouteElement ExpiredRemarksRoute { get; } = new RouteElement("expired", RemarksRoute);

        public static RouteElement SettingsRoute { get; } = new RouteElement("settings");
        /// <summary>
        /// With SettingsRoute as parent, GetAbsoluteRoute() yields "//settings/appearance", while
        /// GetRelativeRoute() yields just "appearance".
        /// </summary>
        public static RouteElement AppearanceAndLanguageRoute { get; } = new RouteElement("appearance", SettingsRoute);
        public static RouteElement NotificationsRoute { get; } = new RouteElement("notifications", SettingsRoute);
        public static RouteElement ExtendedRoute { get; } = new RouteElement("extended", SettingsRoute);

        public static RouteElement CategoryRoute { get; } = new RouteElement("categories");

        public static RouteElement AboutRoute { get; } = new RouteElement("about");
        public static RouteElement ErrorLogRoute { get; } = new RouteElement("errorLog");

        /// <summary>
        /// Runs once, on first access to any member of Routes, so the page registrations below
        /// exist only after something has touched this class.
        /// </summary>
        static Routes()
        {
            // Only the elements registered in this block are tied to page types by this class; the
            // others, such as dashboard, the remarks tabs, settings, categories and about, get no
            // Routing registration here.
            WelcomeRoute.RegisterRoute(typeof(Welcome.Welcome));

            // Register relative routes
            RegistrationDetailsRoute.RegisterRoute(typeof(RegistrationDetails));
            EmailRoute.RegisterRoute(typeof(EnterMail));
            EmailConfirmationRoute.RegisterRoute(typeof(EnterVerificationToken));
            RegionSelectionRoute.RegisterRoute(typeof(SelectRegion));
            CodeRoute.RegisterRoute(typeof(CodeRegistration));

            RemarkDetailsRoute.RegisterRoute(typeof(RemarkDetails.RemarkDetails));

            AppearanceAndLanguageRoute.RegisterRoute(typeof(AppearanceAndLanguage));
            NotificationsRoute.RegisterRoute(typeof(Settings.Notifications.Notifications));
            ExtendedRoute.RegisterRoute(typeof(Extended));

            ErrorLogRoute.RegisterRoute(typeof(ErrorLog.ErrorLog));

            // Assigned after registration and only from Name, so these string properties carry the
            // bare segment; renaming an element changes the matching string too.
            Dashboard = DashboardRoute.Name;
            Remarks = RemarksRoute.Name;
            RemarksActive = ActiveRemarksRoute.Name;
            RemarksUnread = UnreadRemarksRoute.Name;
            RemarksUpcoming = UpcomingRemarksRoute.Name;
            RemarksHistory = RemarksHistoryRoute.Name;
            RemarksExpired = ExpiredRemarksRoute.Name;
            Categories = CategoryRoute.Name;
            Settings = SettingsRoute.Name;
            Appearance = AppearanceAndLanguageRoute.Name;
            Notifications = NotificationsRoute.Name;
            Extended = ExtendedRoute.Name;
            About = AboutRoute.Name;
            Registrations = RegistrationsRoute.Name;
            LoginRegistrations = LoginRegistrationsRoute.Name;
            Login = LoginRoute.Name;
        }
    }
}
