namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Platform the bug was reported from (NativeBugReportInfo.Platform).
    /// </summary>
    public enum BugPlatform
    {
        Unknown,
        Windows,
        Switch,
        PlayStation,
        Xbox
    }
}
