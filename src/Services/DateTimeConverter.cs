/*
 * Reads a DateTime as UTC whatever its Kind, then converts it to the machine's local time zone.
 */
using System;

namespace LanleLio
{
    public class DateTimeConverter
    {
        public DateTime ConvertUTCToLocalTimeZone(DateTime utcTime)
        {
            return DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
