/*
 * Carries the details of one bug report as a plain value type. It holds flags that choose what to
 * attach and how to submit, descriptive strings and file paths, the platform, a window handle and
 * the total memory.
 */
using System;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Being a struct, each assignment or pass by value copies every field, though the string
    /// fields still refer to shared immutable strings.
    /// </summary>
    public struct NativeBugReportInfo
    {
        public bool ReportBug;

        public bool IsAssertionFailure;

        public bool RequestsScreenshot;

        public bool IsScriptCrash;

        public bool IsModded;

        public bool ArePackagesModified;

        public bool ShouldAutoSubmit;

        public bool SubmitBugsToJira;

        public bool AttachDxDiag;

        public bool AttachScreenshotFromClipboard;

        public string AppTitle;

        public string Message;

        public string DefaultAssignee;

        public string DetailMessage;

        public string StackTrace;

        public string LogFile;

        public string BuildNumberString;

        public string ActiveProfile;

        public string ActiveSaveFilePath;

        public string PrevSaveFilePath;

        public string UserDataPath;

        public string ScreenshotPath;

        public string MiniDumpPath;

        public string NvidiaAftermathPath;

        public string LastLuaSeed;

        public string RendererInfo;

        public string Language;

        public string PlatformUsername;

        public string ActiveScreens;

        public string ActiveEnemies;

        public string HeadlineSaveInfo;

        public BugPlatform Platform;

        public string PlatformStore;

        public string CommandLine;

        public int MaxLogSize;

        public IntPtr GameWindowHandle;

        public ulong TotalRam;

        /// <summary>
        /// Equals 0x0401, one above the Win32 WM_USER base of 0x0400, so it falls in the range
        /// Windows leaves for application-defined window messages.
        /// </summary>
        public const uint BugReportCompleteWindowMessage = 0x0400u + 1;
    }
}
