/*
 * The root record for one scanned computer: the scan header, a Hardware object and one list per
 * kind of finding. Several read-only properties are derived rather than stored. Name prefers the
 * WMI name, while Domain, CurrentUser and IsServer read through Hardware. The Has… flags test list
 * counts. Hardware and every list start non-null, so the derived properties work on a freshly
 * built object. ExchangeInstance alone starts null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WELVAVEX.Common.Xml.AuditData;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// A scanned computer: the scan header, its hardware and everything found on it.
    /// </summary>
    public class Computer
    {
        public string DiscoveryName { get; set; }

        public string NameFromWMI { get; set; }

        /// <summary>
        /// The name from WMI when set, else the discovery name.
        /// </summary>
        public string Name
        {
            // An empty WMI name counts as missing. With NameFromWMI "" and DiscoveryName "PC01"
            // the result is "PC01". If both are empty, the empty or null DiscoveryName is
            // returned.
            get { return string.IsNullOrEmpty(NameFromWMI) ? DiscoveryName : NameFromWMI; }
        }

        /// <summary>
        /// The hardware's domain.
        /// </summary>
        public string Domain
        {
            // Reads through Hardware, so this and every other forwarding property throws if
            // Hardware has been set to null.
            get { return Hardware.Domain; }
        }

        /// <summary>
        /// Domain\Name, or the name alone when there is no domain.
        /// </summary>
        public string FullPath
        {
            // Example: Domain "CORP" and Name "PC01" give "CORP\PC01"; a null or empty Domain
            // gives "PC01".
            get { return string.IsNullOrEmpty(Domain) ? Name : Domain + "\\" + Name; }
        }

        /// <summary>
        /// Forwards to the hardware's connected IP address.
        /// </summary>
        [XmlIgnore]
        public string ConnectedIpAddress
        {
            // Unlike the other forwarding properties, this one has a setter. XmlIgnore keeps
            // XmlSerializer from writing the address twice, here and again inside Hardware. The
            // value is stored only on Hardware.
            get { return Hardware.ConnectedIpAddress; }
            set { Hardware.ConnectedIpAddress = value; }
        }

        /// <summary>
        /// The hardware's user.
        /// </summary>
        public string CurrentUser
        {
            get { return Hardware.User; }
        }

        public string PdmName { get; set; }

        public string MdmId { get; set; }

        public string ToolIdentifier { get; set; }

        public string DataStoreVersion { get; set; }

        public string AgentVersion { get; set; }

        public string NodeId { get; set; }

        public string OsSku { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string InstallPath { get; set; } = string.Empty;

        public string Status { get; set; }

        public bool ErrorOccurred { get; set; }

        public string ErrorMessage { get; set; }

        public DateTime ScanStart { get; set; }

        public DateTime ScanFinish { get; set; }

        /// <summary>
        /// Same as <see cref="ScanFinish"/>.
        /// </summary>
        public DateTime ScanEnd
        {
            // Get-only, so it adds no stored value of its own.
            get { return ScanFinish; }
        }

        public DateTime? LastSuccessfulScan { get; set; }

        public bool IsWaterMarked { get; set; }

        public bool IsFound { get; set; }

        /// <summary>
        /// The operating system is a server one.
        /// </summary>
        public bool IsServer
        {
            get { return Hardware.IsServerOs; }
        }

        /// <summary>
        /// The computer has been scanned successfully at least once.
        /// </summary>
        public bool HasSuccessfulScan
        {
            // True as soon as any success has been recorded, however old it is.
            get { return LastSuccessfulScan.HasValue; }
        }

        /// <summary>
        /// The latest scan succeeded.
        /// </summary>
        public bool HasRecentSuccessfulScan
        {
            // A lifted DateTime comparison, so a null LastSuccessfulScan gives false. Example:
            // ScanStart 10:00 and LastSuccessfulScan 10:05 give true; a success from an earlier
            // day gives false.
            get { return LastSuccessfulScan >= ScanStart; }
        }

        public bool HasAntiVirusProducts
        {
            // The count-based flags depend on the list initialisers. If a list property is
            // assigned null, its flag throws instead of returning false.
            get { return AntiVirusProducts.Count > 0; }
        }

        public bool HasFiles
        {
            get { return Files.Count > 0; }
        }

        public bool HasSoftwareInstall
        {
            get { return SoftwareInstalls.Count > 0; }
        }

        public bool HasSoftwareLogs
        {
            get { return SoftwareLogs.Count > 0; }
        }

        public bool HasSoftwareLastUsed
        {
            get { return SoftwareLastUsed.Count > 0; }
        }

        public bool HasEnvironmentVariables
        {
            get { return EnvironmentVariables.Count > 0; }
        }

        public bool HasRegistryKeys
        {
            get { return RegistryKeys.Count > 0; }
        }

        public bool HasSerialNumbers
        {
            get { return SerialNumbers.Count > 0; }
        }

        public bool HasSqlInstance
        {
            get { return SqlInstances.Count > 0; }
        }

        public bool HasExchangeInstance
        {
            // ExchangeInstance is the only single-object finding, so presence is a null test, not
            // a count.
            get { return ExchangeInstance != null; }
        }

        public bool HasErrors
        {
            get { return Errors.Count > 0; }
        }

        public bool HasRunningProcesses
        {
            get { return RunningProcesses.Count > 0; }
        }

        /// <summary>
        /// Created here so the forwarding properties above have an object to read from.
        /// </summary>
        public Hardware Hardware { get; set; } = new Hardware();

        public List<Error> Errors { get; set; } = new List<Error>();

        public List<FileInformation> Files { get; set; } = new List<FileInformation>();

        public List<RegistryKeyValue> RegistryKeys { get; set; } = new List<RegistryKeyValue>();

        public List<EnvironmentVariable> EnvironmentVariables { get; set; } = new List<EnvironmentVariable>();

        public List<SerialNumberInfo> SerialNumbers { get; set; } = new List<SerialNumberInfo>();

        public List<SoftwareInstall> SoftwareInstalls { get; set; } = new List<SoftwareInstall>();

        public List<SoftwareLogEntry> SoftwareLogs { get; set; } = new List<SoftwareLogEntry>();

        public List<LastUsedSoftware> SoftwareLastUsed { get; set; } = new List<LastUsedSoftware>();

        public List<AntiVirusProduct> AntiVirusProducts { get; set; } = new List<AntiVirusProduct>();

        public List<FlexLmLicenseServer> FlexLmLicenseServers { get; set; } = new List<FlexLmLicenseServer>();

        public List<SqlInstance> SqlInstances { get; set; } = new List<SqlInstance>();

        public ExchangeInstance ExchangeInstance { get; set; }

        public List<RunningProcess> RunningProcesses { get; set; } = new List<RunningProcess>();

        public List<VirtualMachine> VirtualMachines { get; set; } = new List<VirtualMachine>();

        public List<MsiDataRecord> MsiFiles { get; set; } = new List<MsiDataRecord>();

        public List<MsiInstall> MsiInstalls { get; set; } = new List<MsiInstall>();

        public List<ExeInventoryRecord> ExeInventory { get; set; } = new List<ExeInventoryRecord>();

        public List<ExeLogRecord> ExeLogs { get; set; } = new List<ExeLogRecord>();

        /// <summary>
        /// SoftwareUsages and FolderInventory reuse ExeInventoryRecord, the same type as
        /// ExeInventory.
        /// </summary>
        public List<ExeInventoryRecord> SoftwareUsages { get; set; } = new List<ExeInventoryRecord>();

        public List<ExeInventoryRecord> FolderInventory { get; set; } = new List<ExeInventoryRecord>();

        public List<AutodeskApplication> Applications { get; set; } = new List<AutodeskApplication>();

        public List<AutodeskServiceReport> ServiceReports { get; set; } = new List<AutodeskServiceReport>();

        public List<AutodeskProduct> Products { get; set; } = new List<AutodeskProduct>();

        /// <summary>
        /// Subscriptions, license servers and ADLM data all use the generic FileDecodedContents
        /// record rather than an Autodesk type.
        /// </summary>
        public List<FileDecodedContents> AutodeskSubscriptions { get; set; } = new List<FileDecodedContents>();

        public List<FileDecodedContents> AutodeskLicenseServers { get; set; } = new List<FileDecodedContents>();

        public List<AutodeskPlugin> AutodeskPlugins { get; set; } = new List<AutodeskPlugin>();

        public List<FileDecodedContents> AdlmData { get; set; } = new List<FileDecodedContents>();

        /// <summary>
        /// Shares the LastUsedSoftware type with SoftwareLastUsed.
        /// </summary>
        public List<LastUsedSoftware> AutodeskLastUsed { get; set; } = new List<LastUsedSoftware>();
    }

    /// <summary>
    /// An error met while scanning a computer.
    /// </summary>
    public class Error
    {
        public string Source { get; set; }

        public string Message { get; set; }
    }
}
