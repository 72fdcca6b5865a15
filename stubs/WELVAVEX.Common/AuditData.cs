// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Xml.AuditData), which is not available:
// written from its callers here, with only the members they use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace WELVAVEX.Common.Xml.AuditData
{
    /// <summary>
    ///     The audit data of a ScanWin run: its version and the scanned computers.
    /// </summary>
    public class AuditData
    {
        private AuditData()
        {
        }

        public AuditData(string version)
        {
            Version = version;
            AdskScanWin = new ScanWinData() { Version = version };
        }

        public string Version { get; set; }

        public ScanWinData AdskScanWin { get; set; }
    }

    /// <summary>
    ///     The ScanWin computers and their Autodesk scout rows.
    /// </summary>
    public class ScanWinData
    {
        public string Version { get; set; }

        public List<ScanWinComputer> Computers { get; set; } = new List<ScanWinComputer>();

        public List<AutodeskScoutItem> AutodeskScoutItems { get; set; } = new List<AutodeskScoutItem>();
    }

    /// <summary>
    ///     One computer of the audit data.
    /// </summary>
    public class ScanWinComputer
    {
        public string Name { get; set; }

        public string Domain { get; set; }

        public string Workgroup { get; set; }

        public List<EnvironmentVariable> EnvironmentVariables { get; set; }

        public List<Error> Errors { get; set; }

        public bool HasSuccessfulScan { get; set; }

        public DateTime? LastSuccessfulScan { get; set; }

        public DateTime ScanStart { get; set; }

        public DateTime ScanEnd { get; set; }

        public List<LastUsedSoftware> SoftwareLastUsed { get; set; }

        public List<SoftwareLogEntry> SoftwareLogs { get; set; }

        public string Status { get; set; }

        public Hardware Hardware { get; set; }

        public List<RegistryKeyValue> RegistryKeys { get; set; }

        /// <summary>
        ///     The computer's files; XmlSerializer writes them through <see cref="FileList"/>.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ScanWinComputerFile> Files { get; set; }

        /// <summary>
        ///     <see cref="Files"/> as a list, for XmlSerializer.
        /// </summary>
        [XmlArray("Files")]
        public List<ScanWinComputerFile> FileList
        {
            get { return Files as List<ScanWinComputerFile> ?? Files?.ToList(); }
            set { Files = value; }
        }
    }

    /// <summary>
    ///     A file looked for on a computer, and what was found.
    /// </summary>
    public class ScanWinComputerFile
    {
        public string FileName { get; set; }

        public string Description { get; set; }

        public string Path { get; set; }

        public List<FileDecodedContents> Contents { get; set; }

        public string AccessError { get; set; }

        public DateTime? Accessed { get; set; }

        public List<PublisherFound> PublishersFound { get; set; } = new List<PublisherFound>();

        public string HexContents { get; set; }

        /// <summary>
        ///     Whether the file was collected: it carries contents.
        /// </summary>
        public bool FileCollected => Contents?.Count > 0;

        public string Content { get; set; }

        public string Version { get; set; }

        public string Publisher { get; set; }

        public long Size { get; set; }

        public DateTime? CreatedDate { get; set; }

        public DateTime? LastWriteDate { get; set; }

        public List<string> Files { get; set; } = new List<string>();
    }

    /// <summary>
    ///     The ADLM report rows.
    /// </summary>
    public class AdlmReport
    {
        public List<AdlmEntryItem> Items { get; set; } = new List<AdlmEntryItem>();

        public void AddRange(IEnumerable<AdlmEntryItem> items)
        {
            Items.AddRange(items);
        }
    }

    /// <summary>
    ///     An MSI record: an ESI row (computer, publisher, product, version, metric) or an MSI file record.
    /// </summary>
    public class MsiDataRecord
    {
        public string InstallPath { get; set; }

        public FileRecord File { get; set; } = new FileRecord();

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public ToolInfo ToolInfo { get; set; } = new ToolInfo();

        public string ComputerName { get; set; }

        public string Publisher { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Metric { get; set; }
    }

    /// <summary>
    ///     A file of an MSI or EXE record.
    /// </summary>
    public class FileRecord
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public string Sha256Hash { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        public long Length { get; set; }

        public bool IsFolder { get; set; }
    }

    /// <summary>
    ///     The tool that made an MSI record.
    /// </summary>
    public class ToolInfo
    {
        public string Identifier { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    ///     An EXE record: an EXE data row or an inventory item of a computer.
    /// </summary>
    public class ExeDataRecord
    {
        public string ComputerName { get; set; }

        public string DriveLetter { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public DateTime FileDate { get; set; }

        public string Manufacturer { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        [XmlIgnore]
        public ExeInventoryRecord ExeInventoryRecord { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public Hardware Hardware { get; set; }

        public string AgentVersion { get; set; }

        /// <summary>
        ///     Whether the computer, file path and file name the EXE data needs are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(ComputerName) && !string.IsNullOrWhiteSpace(FilePath) && !string.IsNullOrWhiteSpace(FileName);
        }
    }

    /// <summary>
    ///     A hardware data row.
    /// </summary>
    public class HardwareDataRecord
    {
        public string DeviceName { get; set; }

        public string DomainName { get; set; }

        public string OperatingSystem { get; set; }

        public string ServicePack { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public string DeviceType { get; set; }

        public string PhysicalOrVirtual { get; set; }

        public string PhysicalHost { get; set; }

        public string IPAddress { get; set; }

        public string CPUName { get; set; }

        public int? NumberPhysicalCPUs { get; set; }

        public int? CPUCores { get; set; }

        public int? CPUThreads { get; set; }

        public int? NumberLogicalCPUs { get; set; }

        public bool? MultiThreadingEnabled { get; set; }

        public string CPUSpeedInMHz { get; set; }

        public DateTime? BIOSDate { get; set; }

        public DateTime? LastSeenDate { get; set; }

        public long? RAM { get; set; }

        public string SerialNumber { get; set; }

        public string LastLoggedOnUser { get; set; }

        public string VirtualisationType { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    ///     A metered (software usage) data row.
    /// </summary>
    public class MeteredDataRecord
    {
        public string DeviceName { get; set; }

        public string FileName { get; set; }

        public string FileSize { get; set; }

        public string FileVersion { get; set; }

        public DateTime? PeriodStart { get; set; }

        public DateTime? PeriodEnd { get; set; }

        public DateTime? LastUsageDate { get; set; }

        /// <summary>
        ///     Whether the device, file name and last usage date the metered data needs are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(DeviceName) && !string.IsNullOrWhiteSpace(FileName) && LastUsageDate.HasValue;
        }
    }
}
