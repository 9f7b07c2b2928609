using System;
using SimioAPI;

namespace TeltaLix.Extensions
{
    public static class IExecutionContextExtensions
    {
        /// <summary>
        /// The run's start plus the calendar's time, which is in hours.
        /// </summary>
        public static DateTime CurrentTime(this IExecutionContext context)
        {
            return context.ExecutionInformation.RunStartTime.AddHours(context.Calendar.TimeNow);
        }
    }
}
