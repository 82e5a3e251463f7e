/*
 * Polls a condition on a thread-pool task every frequency milliseconds until it becomes false
 * (WaitWhile) or true (WaitUntil). If polling has not finished within timeout milliseconds,
 * TimeoutException is thrown; the default of -1 makes Task.Delay wait forever.
 */
using System;
using System.Threading.Tasks;

namespace DalApi
{
    public static class TaskEx
    {
        public static async Task WaitWhile(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTask = Task.Run(async () =>
            {
                while (condition()) await Task.Delay(frequency);
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
                throw new TimeoutException();
        }

        public static async Task WaitUntil(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTask = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency);
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
                throw new TimeoutException();
        }
    }
}
