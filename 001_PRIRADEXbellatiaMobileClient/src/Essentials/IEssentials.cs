/*
 * Wraps platform services behind one interface: a connectivity event that carries a bool, the app
 * version, the device platform, main-thread dispatch, opening a URI with a bool result, an online
 * check, and key-value preferences. Preferences have string, bool, int and long overloads, and
 * each getter takes a default value.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Essentials {
	public interface IEssentials {
		event EventHandler<bool> ConnectivityChanged;

		Version ApplicationVersion { get; }

		void BeginInvokeOnMainThread(Action action);

		DevicePlatform DevicePlatform { get; }

		Task<bool> TryOpenUriAsync(string uri);

		bool IsOnline();

		bool PreferencesContainsKey(string key);

		void ClearPreferences();

		string GetPreference(string key, string defaultValue);

		void SetPreference(string key, string value);

		bool GetPreference(string key, bool defaultValue);

		void SetPreference(string key, bool value);

		int GetPreference(string key, int defaultValue);

		void SetPreference(string key, int value);

		long GetPreference(string key, long defaultValue);

		void SetPreference(string key, long value);
	}
}
