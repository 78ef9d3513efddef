/*
 * Holds notification preferences as five bool properties: vibration and sound on/off flags, and
 * flags saying whether vibration, sound and light may be changed. Every setter hands its work to
 * NotifyIf from the NotifyProperty base.
 */
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Settings.Notifications
{
    public class ViewModel : NotifyProperty
    {
        private bool _vibrationEnabled;
        private bool _soundEnabled;
        private bool _canChangeVibration;
        private bool _canChangeSound;
        private bool _canChangeLight;

        public bool VibrationEnabled
        {
            get => _vibrationEnabled;
            // The inequality is evaluated against the old field value before NotifyIf runs; it
            // gets that result, the assignment wrapped in a lambda, and the property name, so
            // storing the value is left to NotifyIf.
            set => NotifyIf(_vibrationEnabled != value, () => _vibrationEnabled = value, nameof(VibrationEnabled));
        }

        public bool SoundEnabled
        {
            get => _soundEnabled;
            set => NotifyIf(_soundEnabled != value, () => _soundEnabled = value, nameof(SoundEnabled));
        }

        public bool CanChangeVibration
        {
            get => _canChangeVibration;
            set => NotifyIf(_canChangeVibration != value, () => _canChangeVibration = value, nameof(CanChangeVibration));
        }

        public bool CanChangeSound
        {
            get => _canChangeSound;
            set => NotifyIf(_canChangeSound != value, () => _canChangeSound = value, nameof(CanChangeSound));
        }

        /// <summary>
        /// Light has only this change flag; no matching enabled property exists.
        /// </summary>
        public bool CanChangeLight
        {
            get => _canChangeLight;
            set => NotifyIf(_canChangeLight != value, () => _canChangeLight = value, nameof(CanChangeLight));
        }
    }
}
