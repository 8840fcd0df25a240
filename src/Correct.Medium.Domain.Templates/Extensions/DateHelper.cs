/*
 * Turns a date string into a DateTime by rewriting the custom tokens (Y, MTH, MTHN, D, H, M, S, Q)
 * into a .NET pattern and parsing it with the ru-RU culture.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Correct.Medium.Domain.Templates.Extensions;

public static class DateHelper
{
    public static DateTime GetDateTimeByCustomFormat(string date, string customFormat)
    {
        var format = customFormat;

        format = format.Replace("Y", "yyyy");
        format = format.Replace("D", "dd");
        // The lookarounds keep the H and M of MTH intact, so D.MTH.Y becomes dd.MM.yyyy.
        format = Regex.Replace(format, "(?<!T)H", "HH");
        format = Regex.Replace(format, "M(?!T)", "mm");
        format = format.Replace("S", "ss");
        
        format = format.Replace("MTHN", "MMMM");
        format = format.Replace("MTH", "MM");

        while (format.IndexOf('Q') >= 0)
        {
            date = date.Remove(format.IndexOf('Q'), 1);
            format = format.Remove(format.IndexOf('Q'), 1);
        }
            
        return DateTime.ParseExact(date, format, CultureInfo.GetCultureInfo("ru-RU"));
    }
}
