/*
 * Formats a TimeSpan as hours:mm:ss without wrapping hours at 24, so 27 h 5 m 3 s gives 27:05:03.
 */
using System;

namespace Correct.Utils.Extensions.Common
{
    public static class TimeSpanExtensions
    {
        public static string ToStringWithTotalHours(this TimeSpan timeSpan)
        {
            var hours = ((int)timeSpan.TotalHours).ToString().PadLeft(2, '0');
            var minutes = timeSpan.ToString(@"mm\:ss");
            return $"{hours}:{minutes}";
        }
    }
}
