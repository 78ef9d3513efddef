/*
 * Three confirmation states with explicit values zero to two.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.Remark.Enums
{
    public enum ReadingConfirmationState
    {
        Confirmed = 0,
        Pending = 1,
        Disabled = 2
    }
}
