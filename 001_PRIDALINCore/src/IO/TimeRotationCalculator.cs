/*
 * Computes the next file rotation time after a reference time for the configured NewFilePattern.
 * The result is the start of the next year, month, week, day, hour or minute, and unknown patterns
 * yield DateTime.MaxValue.
 */
namespace PRIDALIN.Core.IO {
    using System;
    using System.Threading;

    class TimeRotationCalculator {
        public NewFilePattern NewFilePattern { get; set; }

        public DateTime GetNextRotation(DateTime referenceTime) {
            switch (NewFilePattern) {
                case NewFilePattern.Year:
                    return new DateTime(referenceTime.Year + 1, 1, 1, 0, 0, 0);
                case NewFilePattern.Month:
                    if (referenceTime.Month == 12) {
                        return new DateTime(referenceTime.Year + 1, 1, 1, 0, 0, 0);
                    } else {
                        return new DateTime(referenceTime.Year, referenceTime.Month + 1, 1, 0, 0, 0);
                    }
                case NewFilePattern.Week:
                    DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    DayOfWeek dayOfWeek = referenceTime.DayOfWeek;
                    // The start of the week follows the current thread's culture. For example,
                    // with Monday first, a Wednesday gives (3-1+7)%7=2 and adds 5 days to reach
                    // the next Monday at midnight, while a Monday itself adds a full 7 days.
                    return referenceTime.AddDays(7 - ((dayOfWeek - firstDayOfWeek + 7) % 7)).Date;
                case NewFilePattern.Day:
                    return referenceTime.AddDays(1).Subtract(referenceTime.TimeOfDay);
                case NewFilePattern.Hour:
                    return referenceTime.AddHours(1).Subtract(new TimeSpan(0, 0, referenceTime.Minute, referenceTime.Second, referenceTime.Millisecond));
                case NewFilePattern.Minute:
                    return referenceTime.AddMinutes(1).Subtract(new TimeSpan(0, 0, 0, referenceTime.Second, referenceTime.Millisecond));
                default:
                    return DateTime.MaxValue;
            }
        }
    }

}
