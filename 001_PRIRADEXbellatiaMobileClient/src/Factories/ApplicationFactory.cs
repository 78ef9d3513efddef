/*
 * Gives access to the current Xamarin.Forms Shell and Application through settable delegates. Code
 * calls CurrentShell() or CurrentApplication(), and another source can be assigned; by default
 * they return Shell.Current and Application.Current.
 */
using System;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Factories
{
    public static class ApplicationFactory
    {
        public static Func<Xamarin.Forms.Shell> CurrentShell { get; set; } = GetCurrentShell;
        public static Func<Application> CurrentApplication { get; set; } = GetCurrentApplication;

        #region Get
        private static Xamarin.Forms.Shell GetCurrentShell()
        {
            return Xamarin.Forms.Shell.Current;
        }

        private static Application GetCurrentApplication()
        {
            return Application.Current;
        }
        #endregion
    }
}
