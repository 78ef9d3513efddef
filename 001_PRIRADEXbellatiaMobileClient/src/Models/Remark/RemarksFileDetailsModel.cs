/*
 * Plain data holder for a remarks file: a nullable last-modified time and two flags telling
 * whether the file was found and whether the registration is valid.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Models.Remark
{
    public class RemarksFileDetailsModel
    {
        #region Properties
        public DateTimeOffset? LastModified { get; set; }
        public bool IsRemarksFileFound { get; set; }
        public bool IsRegistrationValid { get; set; }
        #endregion
    }
}
