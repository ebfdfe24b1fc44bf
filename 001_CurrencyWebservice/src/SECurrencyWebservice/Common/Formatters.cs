/*
 * Turns a string exponent into a power-of-ten multiplier, and finds a date on a given weekday by
 * stepping forward or backward from a start date; the two static helpers share no state.
 */
using System;

namespace SECurrencyWebservice.Common
{
    public class Formatters
    {
        /// <summary>
        /// Maps "0" through "15" to ten raised to that power, so "3" gives 1000; any other text,
        /// including null or "16", falls to the default of 100.
        /// </summary>
        public static double GetExchangeMultiplier(string value)
        {
            try
            {
                switch (value)
                {
                    case "0":
                        return 1;

                    case "1":
                        return 10;

                    case "2":
                        return 100;

                    case "3":
                        return 1000;

                    case "4":
                        return 10000;

                    case "5":
                        return 100000;

                    case "6":
                        return 1000000;

                    case "7":
                        return 10000000;

                    case "8":
                        return 100000000;

                    case "9":
                        return 1000000000;

                    case "10":
                        return 10000000000;

                    case "11":
                        return 100000000000;

                    case "12":
                        return 1000000000000;

                    case "13":
                        return 10000000000000;

                    case "14":
                        return 100000000000000;

                    case "15":
                        return 1000000000000000;

                    default:
                        return 100;
                }
            }
            catch (Exception error)
            {
                throw;
            }
        }

        public static DateTime GetDayOfWeek(DateTime current, DayOfWeek day, int daysToAdd)
        {
            try
            {
                // A start date already on the wanted weekday is returned unchanged, without
                // stepping.
                if (current.DayOfWeek == day)
                {
                    return current;
                }

                // Each step moves daysToAdd days and keeps the time of day; from a Wednesday with
                // Monday and -1, two steps back reach Monday.
                current = current.AddDays(daysToAdd);

                while (current.DayOfWeek != day)
                {
                    current = current.AddDays(daysToAdd);
                }

                return current;
            }
            catch (Exception error)
            {
                throw;
            }
        }
    }
}
