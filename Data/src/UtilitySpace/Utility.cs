/*
 * Static helpers that write date-times as zero-padded "YYYY-MM-DD HH:MM:SS" text, build the first
 * and last moments of a given month in that same form, test Gregorian leap years, and produce a
 * random 32-character string of letters and digits. CreateMonthLastDay relies on IsIntercalaryYear
 * for February, and GenerateHashCode draws every character from the shared Random field.
 */
using System;

namespace UtilitySpace
{
    public class Utility
    {
        /// <summary>
        /// One instance is shared by every GenerateHashCode call, so successive calls continue the
        /// same random sequence.
        /// </summary>
        static public System.Random r = new System.Random();

        /// <summary>
        /// Each part is padded separately: year 5 becomes "0005" and month 3 becomes "03". D4 pads
        /// but never truncates, so year 12345 keeps five digits.
        /// </summary>
        static public string GetDateTimeString(DateTime dt)
        {
            string year = string.Format("{0:D4}", dt.Year);
            string month = string.Format("{0:D2}", dt.Month);
            string day = string.Format("{0:D2}", dt.Day);
            string hour = string.Format("{0:D2}", dt.Hour);
            string minute = string.Format("{0:D2}", dt.Minute);
            string second = string.Format("{0:D2}", dt.Second);
            return (year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second);
        }

        /// <summary>
        /// Gives the inclusive start of a month, always day 01 at 00:00:00. Month is not
        /// range-checked here, so 13 yields "-13-".
        /// </summary>
        static public string CreateMonthFirstDay(int Year, int Month)
        {
            string year = string.Format("{0:D4}", Year);
            string month = string.Format("{0:D2}", Month);
            string day = string.Format("{0:D2}", 1);
            return year + "-" + month + "-" + day + " 00:00:00";
        }

        /// <summary>
        /// Gives the inclusive end of the month at 23:59:59, matching CreateMonthFirstDay. Every
        /// month from 1 to 12 overwrites the MaxValue placeholder, and any other month throws
        /// before it is formatted.
        /// </summary>
        static public string CreateMonthLastDay(int Year, int Month)
        {
            int longMonthDays = 31;
            int shortMonthDays = 30;
            int februaryDays = 28;
            int leapFebruaryDays = 29;
            int lastDay = int.MaxValue;
            switch (Month)
            {
                case 1:
                    lastDay = longMonthDays;
                    break;
                case 3:
                    lastDay = longMonthDays;
                    break;
                case 5:
                    lastDay = longMonthDays;
                    break;
                case 7:
                    lastDay = longMonthDays;
                    break;
                case 8:
                    lastDay = longMonthDays;
                    break;
                case 10:
                    lastDay = longMonthDays;
                    break;
                case 12:
                    lastDay = longMonthDays;
                    break;
                case 4:
                    lastDay = shortMonthDays;
                    break;
                case 6:
                    lastDay = shortMonthDays;
                    break;
                case 9:
                    lastDay = shortMonthDays;
                    break;
                case 11:
                    lastDay = shortMonthDays;
                    break;
                // For February, year 1900 gives 28 days and year 2000 gives 29.
                case 2:
                    if (IsIntercalaryYear(Year))
                    {
                        lastDay = leapFebruaryDays;
                    }
                    else
                    {
                        lastDay = februaryDays;
                    }
                    break;
                default:
                    throw new Exception();
            }
            string year = string.Format("{0:D4}", Year);
            string month = string.Format("{0:D2}", Month);
            string day = string.Format("{0:D2}", lastDay);
            return year + "-" + month + "-" + day + " 23:59:59";
        }

        /// <summary>
        /// Applies the Gregorian rule: divisible by 4, but a century year counts only if it is
        /// divisible by 400. So 2024 is true, 1900 is false and 2000 is true.
        /// </summary>
        static public bool IsIntercalaryYear(int Year)
        {
            if (Year % 4 == 0)
            {
                if (Year % 100 != 0)
                {
                    return true;
                }
                if (Year % 400 == 0)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        static public string GenerateHashCode()
        {
            string result = string.Empty;
            for (int i = 0; i < 32; i++)
            {
                // Next() is never negative, so ivalue falls in 0..61. Values 0–25 map to 'A'–'Z',
                // 26–51 to 'a'–'z' and 52–61 to '0'–'9'. For example, 30 gives 'e' and 55 gives
                // '3'.
                int ivalue = r.Next() % 62;
                char cvalue = 'a';
                if (ivalue >= 0 && ivalue < 26)
                {
                    cvalue = (char)((int)'A' + ivalue);
                }
                else if (ivalue >= 26 && ivalue < 52)
                {
                    cvalue = (char)((int)'a' + (ivalue - 26));
                }
                else
                {
                    cvalue = (char)((int)'0' + (ivalue - 52));
                }
                // Appending once per iteration gives exactly 32 characters. Uniqueness across
                // calls is not checked.
                result += cvalue;
            }
            return result;
        }
    }
}
