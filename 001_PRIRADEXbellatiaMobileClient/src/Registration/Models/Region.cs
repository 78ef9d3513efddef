/*
 * Pairs a display name with the remark group Guid it stands for.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Registration.Models
{
    public class Region
    {
        public Guid RemarkGroupGuid { get; set; }
        public string Name { get; set; }
    }
}
