/*
 * Web-service result reporting, in three separate flags, whether categorization was added, updated
 * or deleted.
 */
namespace PRIRADEX.bellatia.MobileClient.Services.Models
{
    public class CategorizationActualization : WebserviceResult
    {
        public bool HasNewCategorization { get; set; }
        public bool HasUpdatedCategorization { get; set; }
        public bool HasDeletedCategorization { get; set; }
    }
}
