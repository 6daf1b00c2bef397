using System;

/// <summary>
/// Converts the server's Unix times (seconds since 1970 UTC) into spans from now and countdown text.
/// </summary>
public static class TimeHelper
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The span from now until the given time; negative once it has passed.
    /// </summary>
    public static TimeSpan SecondsFromNow(int unixSeconds)
    {
        return UnixEpoch.AddSeconds(unixSeconds) - DateTime.UtcNow;
    }

    /// <summary>
    /// hh:mm:ss of the whole span, hours not wrapped at a day; 00:00:00 once it is not positive.
    /// </summary>
    public static string ConvertTimeSpanToString(TimeSpan span)
    {
        if (span.TotalSeconds <= 0)
        {
            return "00:00:00";
        }
        return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }
}
