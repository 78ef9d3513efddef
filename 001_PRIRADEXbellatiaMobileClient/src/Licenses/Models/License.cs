namespace PRIRADEX.bellatia.MobileClient.Licenses.Models
{
	/// <summary>
	/// One row of the licenses list; Link is the address opened on tap.
	/// </summary>
	public class License
	{
		public string Name { get; set; }

		public string LicenseName { get; set; }

		public string Link { get; set; }

		public string Copyright { get; set; }
	}
}
