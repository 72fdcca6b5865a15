/*
 * Plain records for software findings on a computer. They cover installed programs, install logs,
 * last-used programs, serial numbers, Windows Installer products, executable inventory and logs,
 * anti-virus products, FlexLM license servers, SQL Server and Exchange instances, and running
 * processes. Computer holds them in lists, apart from a single ExchangeInstance. Only a few
 * members compute anything, such as SerialNumberInfo.PublisherIsAutodesk and
 * SqlInstance.ProductNameFromVersion. Everything else is stored as found. Where an initialiser is
 * given, a new record starts with an empty string, list or FileRecord instead of null.
 */
using System;
using System.Collections.Generic;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// An installed program.
    /// </summary>
    public class SoftwareInstall
    {
        /// <summary>
        /// Defaults to Unknown, the enum's first member.
        /// </summary>
        public SoftwareInstallSource Source { get; set; }

        /// <summary>
        /// Starts empty rather than null, so string operations on it need no null check.
        /// </summary>
        public string Publisher { get; set; } = string.Empty;

        public string Product { get; set; }

        public string Version { get; set; }

        public string Language { get; set; }

        public string Architecture { get; set; }

        public string InstallPath { get; set; }

        /// <summary>
        /// Null when no install date was found.
        /// </summary>
        public DateTime? InstallDate { get; set; }

        public string UninstKey { get; set; }

        public string HkeyPath { get; set; }

        public string HkeyValue { get; set; }

        public DateTime? ScanDate { get; set; }

        public bool Exists { get; set; }

        public bool IsHeuristic { get; set; }
    }

    /// <summary>
    /// An entry of a software install/uninstall log.
    /// </summary>
    public class SoftwareLogEntry
    {
        public DateTime? Date { get; set; }

        public string Action { get; set; }

        public string Publisher { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string User { get; set; }
    }

    /// <summary>
    /// A program and when it was last used.
    /// </summary>
    public class LastUsedSoftware
    {
        public string PrefetchFileName { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Null when the size could not be read, as distinct from a zero-byte file.
        /// </summary>
        public long? FileSize { get; set; }

        public DateTime? LastUsed { get; set; }

        public bool FileExists { get; set; }

        public string Publisher { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string FullPath { get; set; }
    }

    /// <summary>
    /// A product serial number found on a computer.
    /// </summary>
    public class SerialNumberInfo
    {
        /// <summary>
        /// Starts empty, so PublisherIsAutodesk returns false on a new record.
        /// </summary>
        public string Publisher { get; set; } = string.Empty;

        /// <summary>
        /// The publisher is Autodesk (ignoring case).
        /// </summary>
        public bool PublisherIsAutodesk
        {
            // The whole string must match, ignoring case. "autodesk" gives true, but "Autodesk,
            // Inc." and a null publisher give false.
            get { return string.Equals(Publisher, "Autodesk", StringComparison.OrdinalIgnoreCase); }
        }

        public string Description { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Serial { get; set; }

        public string Type { get; set; }

        public string ProductCode { get; set; }

        public string BundleCode { get; set; }
    }

    /// <summary>
    /// A Windows Installer product.
    /// </summary>
    public class MsiInstall
    {
        public string Name { get; set; }

        public string Vendor { get; set; }

        public string InstalledVersion { get; set; }

        public string InstalledMsiVersion { get; set; }

        public string UpdateVersion { get; set; }

        public string SerialNumber { get; set; }

        public bool IsWaterMarked { get; set; }

        public bool IsX64 { get; set; }

        public DateTime? InstallDate { get; set; }

        public DateTime? LastSuccessfulScan { get; set; }
    }

    /// <summary>
    /// An executable (or folder) found on a computer.
    /// </summary>
    public class ExeInventoryRecord
    {
        /// <summary>
        /// Created per record, so File is never null on a new record.
        /// </summary>
        public FileRecord File { get; set; } = new FileRecord();

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string InstallPath { get; set; }

        public DateTime? LastSuccessfulScan { get; set; }

        /// <summary>
        /// Starts at 0.
        /// </summary>
        public int ScanCount { get; set; }

        /// <summary>
        /// Defaults to WasLaunched, the enum's first member.
        /// </summary>
        public SoftwareState State { get; set; }
    }

    /// <summary>
    /// A logged execution of a program.
    /// </summary>
    public class ExeLogRecord
    {
        public string Publisher { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public DateTime? ExecutionDate { get; set; }

        public FileRecord File { get; set; } = new FileRecord();
    }

    /// <summary>
    /// An anti-virus product.
    /// </summary>
    public class AntiVirusProduct
    {
        public string ProductName { get; set; }

        /// <summary>
        /// Same as <see cref="ProductName"/>.
        /// </summary>
        public string Name
        {
            get { return ProductName; }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Same as <see cref="Enabled"/>.
        /// </summary>
        public bool IsEnabled
        {
            get { return Enabled; }
        }

        public bool UpToDate { get; set; }

        public DateTime? ScanDate { get; set; }

        /// <summary>
        /// Defaults to Unknown.
        /// </summary>
        public AntiVirusAgentState AgentState { get; set; }

        public DateTime? LastAlertDateTime { get; set; }

        public string LastAlertReference { get; set; }

        public DateTime? DefinitionDate { get; set; }

        public string DefinitionVersion { get; set; }

        public string ProductSourceName { get; set; }

        public string ProductSourceVersion { get; set; }

        public DateTime? ProductExpirationTime { get; set; }

        /// <summary>
        /// Null when activation could not be determined.
        /// </summary>
        public bool? IsActivated { get; set; }
    }

    /// <summary>
    /// A running FlexLM license server.
    /// </summary>
    public class FlexLmLicenseServer
    {
        public string Process { get; set; }

        public string VendorProcess { get; set; }

        public string LicenseFile { get; set; }

        public string LogFile { get; set; }

        public DateTime? Started { get; set; }

        /// <summary>
        /// Starts empty, so entries can be added straight away.
        /// </summary>
        public List<LicenseFileServerEntry> LicenseFileServerEntries { get; set; } = new List<LicenseFileServerEntry>();
    }

    /// <summary>
    /// An entry of a FlexLM license file.
    /// </summary>
    public class LicenseFileServerEntry
    {
        public string Value { get; set; }

        /// <summary>
        /// LicenseValueType has only Features, so every entry holds that value.
        /// </summary>
        public LicenseValueType ValueType { get; set; }
    }

    /// <summary>
    /// A SQL Server instance.
    /// </summary>
    public class SqlInstance
    {
        public string InstanceName { get; set; }

        /// <summary>
        /// The SQL Server release named by the version's major (and minor) number.
        /// </summary>
        public string ProductNameFromVersion
        {
            get
            {
                // A null Version is treated as empty. Split always returns at least one part, so
                // parts[0] always exists.
                var parts = (Version ?? string.Empty).Split('.');
                // An empty or non-numeric major part leaves 0, which falls to the default case.
                int.TryParse(parts[0], out var major);
                var minor = 0;
                // With no minor part, minor stays 0.
                if (parts.Length > 1)
                {
                    int.TryParse(parts[1], out minor);
                }
                // Only the major number picks the release, except for 10. Example: "15.0.2000.5"
                // gives "SQL Server 2019", while "abc" or a null Version gives "SQL Server".
                switch (major)
                {
                    case 8: return "SQL Server 2000";
                    case 9: return "SQL Server 2005";
                    // Example: "10.50.6000.34" has minor 50 and gives "SQL Server 2008 R2";
                    // "10.0.1600.22" has minor 0 and gives "SQL Server 2008".
                    case 10: return minor >= 50 ? "SQL Server 2008 R2" : "SQL Server 2008";
                    case 11: return "SQL Server 2012";
                    case 12: return "SQL Server 2014";
                    case 13: return "SQL Server 2016";
                    case 14: return "SQL Server 2017";
                    case 15: return "SQL Server 2019";
                    case 16: return "SQL Server 2022";
                    default: return "SQL Server";
                }
            }
        }

        public string Edition { get; set; }

        public string Version { get; set; }

        public string ServicePack { get; set; }

        public bool IsClustered { get; set; }

        /// <summary>
        /// Plain int, so an unset code reads as 0.
        /// </summary>
        public int LanguageCode { get; set; }

        public string InstallPath { get; set; }

        public string DataPath { get; set; }
    }

    /// <summary>
    /// The Exchange Server installed on a computer.
    /// </summary>
    public class ExchangeInstance
    {
        public string Product { get; set; }

        public string Edition { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Null when the scan date was not recorded.
        /// </summary>
        public DateTime? ScanDate { get; set; }
    }

    /// <summary>
    /// A process running during the scan.
    /// </summary>
    public class RunningProcess
    {
        public string Name { get; set; }

        public string ExecutablePath { get; set; }

        public string CommandLine { get; set; }

        /// <summary>
        /// Both ids default to 0 when unset.
        /// </summary>
        public int ProcessId { get; set; }

        public int ParentProcessId { get; set; }

        public DateTime? CreationTime { get; set; }
    }
}
