/*
 * Calls Start on a not-yet-started task from a thread-pool thread, without waiting for or
 * observing it.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class TaskExtensions
    {
        public static void StartAndForget(this Task task)
        {
            Task.Run(task.Start);
        }
    }
}
