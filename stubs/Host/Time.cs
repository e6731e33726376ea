// Stand-in for the tracker host: days, the day-start shift and the helpers around them.
using System.Globalization;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>How long after midnight the user's day starts (the setting "DayStartShift").</summary>
    public class DayStartShift
    {
        public DayStartShift(TimeSpan time) => Time = time;

        public TimeSpan Time { get; }

        public static DayStartShift GetCurrentShift(GlobalAppSettings settings) => settings.GetSnapshot().GetDayStartShift();

        public static implicit operator TimeSpan(DayStartShift shift) => shift.Time;
    }

    public static class DateExtensions
    {
        /// <summary>The day yyyyMMdd as its midnight.</summary>
        public static DateTime ToDateTime(this int date) =>
            DateTime.ParseExact(date.ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture);

        /// <summary>When the user's day yyyyMMdd starts.</summary>
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) => date.ToDateTime() + dayStartShift;

        /// <summary>When the user's day yyyyMMdd ends: the next day's start.</summary>
        public static DateTime AsEndDateTime(this int date, TimeSpan dayStartShift) => date.ToDateTime().AddDays(1) + dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public static class DayStartShiftExtensions
    {
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(snapshot.Get<TimeSpan?>("DayStartShift") ?? TimeSpan.Zero);

        /// <summary>The time on the clock, from a time in the user's shifted day.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>The date of the user's day that a time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date;
    }

    public static class DateTimeHelper
    {
        /// <summary>A clock time as the host keeps it; here times are kept unshifted, as they are.</summary>
        public static DateTime FromUnshiftedDateTime(DateTime time) => time;
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : description;
    }
}
