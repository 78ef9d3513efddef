/*
 * Holds the outcome of loading a remarks file as settable boolean flags plus a registration Guid,
 * with no logic of its own, so callers fill and read each flag independently.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    public class LoadingRemarksResult
    {
        public bool IsRemarksFileChanged { get; set; }
        public bool IsRegistrationValid { get; set; }
        public bool IsRemarksFileFound { get; set; }
        public bool IsRemarksFileSuccessfullyLoadedAtLeastOnce { get; set; }
        public bool HasChangedRemarks { get; set; }
        public bool IsRemarksFileCompatible { get; set; }
        public bool IsRemarksFileVersionGreaterThanMaxCompatibleDataVersion { get; set; }
        public Guid RegistrationId { get; set; }
        public bool IsRegistrationRemoved { get; set; }
    }
}
