/*
 * Wraps a single DateTime as the value type for in-game dates, and hands comparison, differences,
 * arithmetic and invariant-culture formatting to that DateTime. GameDate.Now reads the current
 * game time from the universe dependency and falls back to a default value when none is available.
 * Both the default struct and Empty (1 January of year 1) count as empty, and ToString with an
 * explicit format and ToStringWithTime return an empty string for them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common;
using Common.DI;
using Common.Ext;

namespace App.Game
{
    public struct GameDate: IComparable<GameDate>, IEqualityComparer<GameDate>
    {
        public int Hour => this.dateTime.Hour;
        public int Minute => this.dateTime.Minute;
        public int Year => this.dateTime.Year;
        public int Month => this.dateTime.Month;
        public int Day => this.dateTime.Day;

        private DateTime dateTime;

        /// <summary>
        /// The fallback given to Apply is the default struct, which holds DateTime's minimum value,
        /// so IsEmpty reports it as empty.
        /// </summary>
        public static GameDate Now =>
            Deps.Universe.Apply(
                (GameUniverse it) => it.Now,
                new GameDate()
            );

        /** returns true if default date */
        public bool IsEmpty()
        {
            // Only the date parts are compared, so 1 January of year 1 at any hour counts as
            // empty; default(GameDate) matches this first clause.
            return 
                (this.Year == 1 && this.Month == 1 && this.Day == 1) || 
                (this.Year == 0 && this.Month == 0 && this.Day == 0);
        }

        public bool IsNotEmpty()
        {
            return !IsEmpty();
        }

        public static GameDate Empty => new(1, 1, 1);

        public GameDate(string date, string format = "yyyy-MM-dd HH:mm")
        {
            // ParseExact throws FormatException when the text does not match the pattern exactly:
            // "2150-03-07 08:30" parses with the default pattern, but "2150-03-07" does not.
            this.dateTime = DateTime.ParseExact(
                date,
                format, 
                System.Globalization.CultureInfo.InvariantCulture
            );
        }

        public GameDate(DateTime dateTime)
        {
            this.dateTime = dateTime;
        }

        /// <summary>
        /// Arguments come in day, month, year order; DateTime throws ArgumentOutOfRangeException
        /// for impossible values such as day 31 of month 2.
        /// </summary>
        public GameDate(int day, int month, int year, int hour = 0, int minute = 0)
        {
            this.dateTime = new DateTime(year, month, day, hour, minute, 0);
        }

        public bool IsAfter(GameDate date)
        {
            return this.dateTime > date.dateTime;
        }

        public bool IsBefore(GameDate date)
        {
            return this.dateTime < date.dateTime;
        }

        /** returns in days */
        public int Diff(GameDate date)
        {
            // TimeSpan.Days truncates toward zero, so dates 47 hours apart give 1, and the result
            // is negative when this date is the earlier one.
            return (this.dateTime - date.dateTime).Days;
        }

        /** returns in hours */
        public int DiffInHours(GameDate date)
        {
            // The cast drops fractional hours, so a 90-minute gap gives 1.
            return (int)(this.dateTime - date.dateTime).TotalHours;
        }

        public int DiffInMinutes(GameDate date)
        {
            return (int) (this.dateTime - date.dateTime).TotalMinutes;
        }

        public GameDate Add(int year = 0, int month = 0, int day = 0)
        {
            // Years are added first, then months, then days. DateTime clamps to the month's end,
            // so 31 January plus one month gives the last day of February.
            return new GameDate(this.dateTime.AddYears(year).AddMonths(month).AddDays(day));
        }

        public GameDate AddTime(int hour, int minute = 0) {
            return new GameDate(this.dateTime.AddHours(hour).AddMinutes(minute));
        }

        public int CompareTo(GameDate other)
        {
            return this.dateTime.CompareTo(other.dateTime);
        }

        /// <summary>
        /// Ignores the instance it is called on and compares the two arguments to the minute,
        /// unlike EqualsByDate, which ignores the time of day.
        /// </summary>
        public bool Equals(GameDate x, GameDate y)
        {
            return x.CompareTo(y) == 0;
        }

        public int GetHashCode(GameDate obj)
        {
            return obj.dateTime.GetHashCode();
        }

        /// <summary>
        /// Does not check IsEmpty, so Empty prints as "0001-01-01".
        /// </summary>
        public override string ToString()
        {
            return this.dateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A call with no arguments binds to the override above, so the empty-string result for
        /// empty dates applies only when a format is passed.
        /// </summary>
        public string ToString(string format = "yyyy-MM-dd")
        {
            if (IsEmpty())
            {
                return "";
            }
            return this.dateTime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        public string ToStringWithTime()
        {
            if (IsEmpty())
            {
                return "";
            }
            return this.dateTime.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool EqualsByDate(GameDate gameDate)
        {
            // Compares the calendar date only; hour and minute are ignored.
            return 
                this.Year == gameDate.Year && 
                this.Month == gameDate.Month && 
                this.Day == gameDate.Day;
        }
    }
}
