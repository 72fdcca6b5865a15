using System.Text.RegularExpressions;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// Patterns for the paths and file names the scanner records (case-insensitive).
    /// </summary>
    public static class Regexs
    {
        /// <summary>
        /// The Windows folder: %SystemRoot%, %WindowsFolder%, %windir% or C:\Windows.
        /// </summary>
        public static readonly Regex SystemRoot = new Regex(@"^(%(SystemRoot|WindowsFolder|windir)%|[a-z]:\\Windows)(\\|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The fonts folder: %Fonts%, %FontsFolder% or ...\Fonts.
        /// </summary>
        public static readonly Regex Fonts = new Regex(@"(^%Fonts(Folder)?%|\\Fonts)(\\|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The 64-bit system folders: %System64Folder%, System32 and SysWOW64.
        /// </summary>
        public static readonly Regex Machine64 = new Regex(@"(^%System64Folder%|\\(System32|SysWOW64))(\\|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The scanner's own programs.
        /// </summary>
        public static readonly Regex ScanWinProcesses = new Regex(@"^ScanWin", RegexOptions.IgnoreCase);

        /// <summary>
        /// User profile folders: %UserProfile%, %AppData%, %LocalAppDataFolder%..., C:\Users\... or C:\Documents and Settings\...
        /// </summary>
        public static readonly Regex Profiles = new Regex(@"^(%(UserProfile|(Local)?AppData(Folder)?)%|[a-z]:\\(Users|Documents and Settings))(\\|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Installers and updaters.
        /// </summary>
        public static readonly Regex NonUsageApps = new Regex(@"(setup|install|unins|updat|msiexec)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Programs of the operating system and platform publishers, left out of the product reports.
        /// </summary>
        public static readonly Regex PublisherBlackList = new Regex(@"^(Microsoft|MsEdge|Windows|Google|Java|vcredist|dotnet)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Adobe Acrobat and Reader programs.
        /// </summary>
        public static readonly Regex AcrobatProduct = new Regex(@"^(Acro|AdobeARM)", RegexOptions.IgnoreCase);
    }
}
