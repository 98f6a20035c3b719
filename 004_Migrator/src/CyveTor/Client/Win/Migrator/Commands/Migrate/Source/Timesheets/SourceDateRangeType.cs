/*
 * Declares fifteen date-range choices, numbered in listed order from 0 (Today, the default) to 14
 * (MaxRange).
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public enum SourceDateRangeType
    {
        Today,
        Week, Month, Year,
        WeekToDate, MonthToDate, YearToDate,
        PreviousWeek, PreviousMonth, PreviousYear,
        Last7Days, Last30Days, LastYear,
        Custom,
        MaxRange
    }
}
