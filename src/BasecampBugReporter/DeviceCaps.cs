namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// GetDeviceCaps indexes, with Win32's values.
    /// </summary>
    public enum DeviceCaps
    {
        DESKTOPVERTRES = 117,
        DESKTOPHORZRES = 118
    }
}
