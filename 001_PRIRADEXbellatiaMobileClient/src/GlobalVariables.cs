using System;

namespace PRIRADEX.bellatia.MobileClient
{
    /// <summary>
    /// Process-wide mutable state shared through static members, with no locking.
    /// </summary>
    public static class GlobalVariables
    {
        #region Static API

        public static bool IsInForeground { get; set; } = false;
        public static bool HasManagedConfiguration { get; set; } = false;

        #endregion

        #region Remarks Filter Constistency

        //-----------------------------------------------------------
        // these variables are used to make sure that the same category id 
        // will be used accross different devices for "All" and "Not Categorized filter"
        //-----------------------------------------------------------
        public static string RemarksFilterAllId { get; set; } = Guid.NewGuid().ToString();
        public static string RemarksFilterUncategorizedId { get; set; } = Guid.NewGuid().ToString();

        #endregion
    }
}
