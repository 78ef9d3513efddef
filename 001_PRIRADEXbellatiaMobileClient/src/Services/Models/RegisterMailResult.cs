/*
 * Mail registration result with one flag for a demo domain.
 */
namespace PRIRADEX.bellatia.MobileClient.Services.Models
{
    public class RegisterMailResult : WebserviceResult
    {
        public bool IsDemoDomain { get; set; }
    }
}
