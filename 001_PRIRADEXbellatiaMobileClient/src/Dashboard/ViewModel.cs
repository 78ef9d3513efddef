/*
 * Holds the dashboard's bindable state: refresh and loading flags plus remark counts in five
 * groups, namely active, unread, upcoming, history and expired. Each setter hands NotifyIf from
 * NotifyProperty a condition that the new value differs and a callback that stores it. Tap
 * commands navigate the current Xamarin.Forms Shell to the absolute route of a remark list or of
 * the category page. A new instance starts with IsLoadingRemarks set to true.
 */
using System;
using System.Windows.Input;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Shell;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Dashboard
{
    public class ViewModel : NotifyProperty
    {
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // The comparison is evaluated before NotifyIf runs; the field is written only
                // inside the callback.
                NotifyIf(_isRefreshing != value, () => { _isRefreshing = value; });
            }
        }

        private int _countRemarksActive;
        public int CountRemarksActive
        {
            get { return _countRemarksActive; }
            set
            {
                NotifyIf(_countRemarksActive != value, () => { _countRemarksActive = value; });
            }
        }

        private int _countRemarksUnread;
        public int CountRemarksUnread
        {
            get { return _countRemarksUnread; }
            set
            {
                NotifyIf(_countRemarksUnread != value, () => { _countRemarksUnread = value; });
            }
        }

        private int _countRemarksUpcoming;
        public int CountRemarksUpcoming
        {
            get { return _countRemarksUpcoming; }
            set
            {
                NotifyIf(_countRemarksUpcoming != value, () => { _countRemarksUpcoming = value; });
            }
        }

        private int _countRemarksHistory;
        public int CountRemarksHistory
        {
            get { return _countRemarksHistory; }
            set
            {
                NotifyIf(_countRemarksHistory != value, () => { _countRemarksHistory = value; });
            }
        }

        private int _countRemarksExpired;
        public int CountRemarksExpired
        {
            get { return _countRemarksExpired; }
            set
            {
                NotifyIf(_countRemarksExpired != value, () => { _countRemarksExpired = value; });
            }
        }

        private bool _isLoadingRemarks;
        public bool IsLoadingRemarks
        {
            get{ return _isLoadingRemarks; }
            set
            {
                NotifyIf(_isLoadingRemarks != value, () => { _isLoadingRemarks = value; });
            }
        }
        
        /// <summary>
        /// The async lambda becomes the command's Action, so Execute returns before navigation
        /// finishes; the commands use no instance state.
        /// </summary>
        public ICommand RemarksActiveTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.ActiveRemarksRoute.GetAbsoluteRoute());
        });
        
        public ICommand RemarksUnreadTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.UnreadRemarksRoute.GetAbsoluteRoute());
        });
        
        public ICommand RemarksUpcomingTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.UpcomingRemarksRoute.GetAbsoluteRoute());
        });
        
        public ICommand RemarksHistoryTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RemarksHistoryRoute.GetAbsoluteRoute());
        });
        
        public ICommand RemarksExpiredTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.ExpiredRemarksRoute.GetAbsoluteRoute());
        });
        
        /// <summary>
        /// Same pattern as the remark commands, but the target is the category page rather than a
        /// remark list.
        /// </summary>
        public ICommand CategoriesTappedCommand { get; } = new Command(async () =>
        {
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.CategoryRoute.GetAbsoluteRoute());
        });
        
        public ViewModel()
        {
            // Bindings see the loading state from the start; nothing in this class sets it back to
            // false.
            IsLoadingRemarks = true;
        }
    }
}
