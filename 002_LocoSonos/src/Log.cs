// One plain-text file in the app's log directory, safe to call from any thread.
using LocoSonos.Shell;

namespace LocoSonos;

/// <summary>
/// Appends timestamped lines to one file; every write reopens the file, so nothing stays open
/// between calls.
/// </summary>
internal static class Log
{
    private static readonly System.Threading.Lock Gate = new();

    /// <summary>
    /// Recomputed on every access, so a change to the log directory applies to the next write.
    /// </summary>
    private static string Path => System.IO.Path.Combine(AppSettings.LogDirectory, "shell.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Error(string message, System.Exception? e = null) =>
        Write("ERROR", e is null ? message : $"{message}: {e}");

    private static void Write(string level, string message)
    {
        try
        {
            // Serialises writers within this process so lines from different threads never
            // interleave.
            lock (Gate)
            {
                // Recreated on each write, so a log directory deleted while running comes back.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
                // Each line reads as "<round-trip local timestamp> LEVEL message", e.g.
                // "2000-01-01T12:00:00.0000000+01:00 INFO started".
                System.IO.File.AppendAllText(
                    Path, $"{System.DateTimeOffset.Now:O} {level} {message}{System.Environment.NewLine}");
            }
        }
        // A failed log write must never take the app down, and the log file is not the user's data either.
        catch (System.Exception e) when (e is System.IO.IOException or System.UnauthorizedAccessException) { }
    }
}
