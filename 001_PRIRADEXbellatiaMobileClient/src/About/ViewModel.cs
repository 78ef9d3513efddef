/*
 * Exposes a version number string whose setter passes NotifyIf the inequality check, the
 * assignment and the property name.
 */
namespace PRIRADEX.bellatia.MobileClient.About {
	public class ViewModel : Models.NotifyProperty {
		private string _versionNumber;

		public string VersionNumber {
			get => _versionNumber;
			set => NotifyIf(_versionNumber != value, () => { _versionNumber = value; }, nameof(VersionNumber));
		}
	}
}
