/// <summary>
/// Log helper of the searches: writes one formatted line to the trace log.
/// </summary>
public static class BPSUtilities
{
    public static void WriteLog(string format, params object[] args)
    {
        System.Diagnostics.Trace.WriteLine(string.Format(format, args));
    }
}
