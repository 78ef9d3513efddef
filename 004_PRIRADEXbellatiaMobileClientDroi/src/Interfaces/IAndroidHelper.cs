/*
 * Platform helpers giving the alarm receiver type and the native push service id.
 */
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces
{
    public interface IAndroidHelper
    {
        Type GetAlarmReceiverType();
        Task<string> GetPnsId();
    }
}
