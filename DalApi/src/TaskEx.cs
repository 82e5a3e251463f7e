/*
 * Polls a condition on a thread-pool task every frequency milliseconds until it becomes false
 * (WaitWhile) or true (WaitUntil). If polling has not finished within timeout milliseconds,
 * polling stops and TimeoutException is thrown; the default of -1 makes Task.Delay wait forever.
 * An exception from the condition reaches the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalApi
{
    public static class TaskEx
    {
        public static async Task WaitWhile(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var cancel = new CancellationTokenSource();
            var waitTask = Task.Run(async () =>
            {
                while (condition()) await Task.Delay(frequency, cancel.Token);
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
            {
                cancel.Cancel();
                throw new TimeoutException();
            }
            await waitTask;
        }

        public static async Task WaitUntil(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var cancel = new CancellationTokenSource();
            var waitTask = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency, cancel.Token);
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
            {
                cancel.Cancel();
                throw new TimeoutException();
            }
            await waitTask;
        }
    }
}
