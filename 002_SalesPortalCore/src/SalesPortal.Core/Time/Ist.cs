namespace SalesPortal.Core.Time;

/// <summary>
/// India Standard Time (UTC+05:30, no daylight saving). The server stores and sends UTC;
/// every date a user sees or picks is an IST calendar date, so screens go through here.
/// </summary>
public static class Ist
{
    public static readonly TimeSpan Offset = TimeSpan.FromMinutes(330);

    /// <summary>The wall-clock time in India now.</summary>
    public static DateTime Now => ToIst(DateTime.UtcNow);

    /// <summary>Today's date in India, which is not the UTC date between 18:30 and midnight UTC.</summary>
    public static DateTime Today => Now.Date;

    /// <summary>A UTC instant as India's wall clock. A value without a kind is taken as UTC, as the API sends it.</summary>
    public static DateTime ToIst(this DateTime utc)
    {
        if (utc.Kind == DateTimeKind.Local)
            utc = utc.ToUniversalTime();
        return DateTime.SpecifyKind(utc + Offset, DateTimeKind.Unspecified);
    }
}
