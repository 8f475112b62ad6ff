/*
 * Parses a timestamp in exactly that pattern under the Turkish culture, returning success as a
 * bool and the parsed value through the out parameter.
 */
using System;
using System.Globalization;

namespace DorriRix.Helpers
{
    public static class DateHelper
    {
        //Tarih kesinlikle dd.MM.yyyy HH:mm:ss olmalı.
        public static Boolean ConvertDate(string date, out DateTime cDate)
        {
            DateTime parsedDate;
            string format = "dd.MM.yyyy HH:mm:ss";
            CultureInfo provider = new CultureInfo("tr-TR");
            if (DateTime.TryParseExact(date, format, provider, DateTimeStyles.None, out parsedDate))
            {
                cDate = parsedDate;
                return true;
            }
            else
            {
                // On failure the out value is DateTime's minimum value (year 1), which callers
                // that ignore the bool will see.
                cDate = new DateTime();
                return false;
            }

        }
    }
}
