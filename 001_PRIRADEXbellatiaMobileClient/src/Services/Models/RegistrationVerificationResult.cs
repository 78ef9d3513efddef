/*
 * Registration check result carrying a completion flag and a list of regions.
 */
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.Services.Models
{
    public class RegistrationVerificationResult : WebserviceResult
    {
        public bool IsRegistrationCompleted { get; set; }

        public IEnumerable<Region> Regions { get; set; }

        public RegistrationVerificationResult() : base()
        {
            // The empty list keeps Regions non-null until something assigns null.
            Regions = new List<Region>();
        }
    }
}
