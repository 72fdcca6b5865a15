/*
 * Enumerations used by the scan records. AntiVirusAgentState and SoftwareInstallSource carry
 * DescriptionAttribute text for display; for example, Registry reads as "Registry uninstall key".
 * The first member of each enum is its default, so an unset AgentState reads Unknown and an unset
 * ExeInventoryRecord.State reads WasLaunched.
 */
using System.ComponentModel;

namespace WELVAVEX.Utilities.ScanWin.Common.Model.Enums
{
    /// <summary>
    /// What the scan saw a program do.
    /// </summary>
    public enum SoftwareState
    {
        WasLaunched,
        WasVirtuallyInstalled
    }

    /// <summary>
    /// The kind of a FlexLM license file entry.
    /// </summary>
    public enum LicenseValueType
    {
        /// <summary>
        /// Features is the only member, so every LicenseFileServerEntry holds it, set or not.
        /// </summary>
        Features
    }

    /// <summary>
    /// The state of an anti-virus agent.
    /// </summary>
    public enum AntiVirusAgentState
    {
        [Description("Unknown")]
        Unknown,

        [Description("Enabled")]
        Enabled,

        [Description("Disabled")]
        Disabled,

        [Description("Expired")]
        Expired
    }

    /// <summary>
    /// Where an installed program was found.
    /// </summary>
    public enum SoftwareInstallSource
    {
        [Description("Unknown")]
        Unknown,

        [Description("Registry uninstall key")]
        Registry,

        [Description("Windows Installer")]
        WindowsInstaller
    }
}
