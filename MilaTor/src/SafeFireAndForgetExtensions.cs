using System;
using System.Threading.Tasks;

namespace MilaTor
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Starts the task without waiting for it; a fault is written to the console instead of
        /// being lost. returnToCallingContext says whether the rest runs on the caller's context.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, bool returnToCallingContext)
        {
            try
            {
                await task.ConfigureAwait(returnToCallingContext);
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
            }
        }
    }
}
