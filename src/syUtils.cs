using System;
using System.Globalization;

/// <summary>
/// Reads a value as MiniJSON hands it over (long, double, string, bool or null) or as the game
/// keeps it in memory (int, ulong, float), as the number type the caller needs.
/// </summary>
public static class syUtils
{
    static double _Number(object o) {
        if (o == null) return 0;
        if (o is bool) return (bool)o ? 1 : 0;
        if (o is string) {
            double d;
            double.TryParse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }
        return Convert.ToDouble(o, CultureInfo.InvariantCulture);
    }

    public static int GetAsInt(object o) {
        return (int)_Number(o);
    }

    /// <summary>
    /// Uids and timestamps: whole numbers keep all 64 bits.
    /// </summary>
    public static ulong GetAsLong(object o) {
        if (o is ulong) return (ulong)o;
        if (o is long) return (ulong)(long)o;
        if (o is int) return (ulong)(int)o;
        ulong u;
        if (o is string && ulong.TryParse((string)o, NumberStyles.Integer, CultureInfo.InvariantCulture, out u)) return u;
        return (ulong)_Number(o);
    }

    public static float GetAsFloat(object o) {
        return (float)_Number(o);
    }

    /// <summary>
    /// Flags come as true/false, 0/1 or "1"/"true".
    /// </summary>
    public static bool GetAsBool(object o) {
        if (o is string) return string.Equals((string)o, "true", StringComparison.OrdinalIgnoreCase) || _Number(o) != 0;
        return _Number(o) != 0;
    }

    /// <summary>
    /// Countdown text such as "1d 2h", "5m 3s" or "0s": the non-zero units, largest first.
    /// </summary>
    public static string FormatSecondsToTimeString(int seconds) {
        int[] sizes = { 86400, 3600, 60, 1 };
        string[] units = { "d", "h", "m", "s" };
        string s = "";
        for (int i = 0; i < sizes.Length; ++i) {
            int n = seconds / sizes[i];
            seconds -= n * sizes[i];
            if (n > 0) s += (s.Length > 0 ? " " : "") + n + units[i];
        }
        return s.Length > 0 ? s : "0s";
    }
}
