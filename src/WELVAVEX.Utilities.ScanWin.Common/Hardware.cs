/*
 * Describes a computer's hardware and operating system. Computer owns it and reads Domain, User,
 * ConnectedIpAddress and IsServerOs through it. Most values are nullable, so "not collected"
 * differs from zero or false. Several get-only properties are aliases for stored ones. Three are
 * derived: Exists from LastSeenDate, IsServerOs from the OS name, and IsVirtualString from
 * IsVirtual. Disks and NetworkAdapters start as empty lists.
 */
using System;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// The hardware and operating system of a computer.
    /// </summary>
    public class Hardware
    {
        /// <summary>
        /// Hardware information has been collected (the computer was seen).
        /// </summary>
        public bool Exists
        {
            // LastSeenDate is the only test; setting any other field does not make Exists true.
            get { return LastSeenDate.HasValue; }
        }

        public string Make { get; set; }

        /// <summary>
        /// Same as <see cref="Make"/>.
        /// </summary>
        public string Manufacturer
        {
            get { return Make; }
        }

        public string Model { get; set; }

        public string Domain { get; set; }

        public string Workgroup { get; set; }

        public string ConnectedIpAddress { get; set; }

        public string IpAddress { get; set; }

        public string OperatingSystem { get; set; }

        /// <summary>
        /// Same as <see cref="OperatingSystem"/>.
        /// </summary>
        public string OsName
        {
            get { return OperatingSystem; }
        }

        public string OsVersion { get; set; }

        /// <summary>
        /// Starts empty rather than null, unlike the other OS strings.
        /// </summary>
        public string OsArchitecture { get; set; } = string.Empty;

        public string ServicePack { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Same as <see cref="SerialNumber"/>.
        /// </summary>
        public string Serial
        {
            get { return SerialNumber; }
        }

        public string ProductKey { get; set; }

        public string BiosVersion { get; set; }

        public DateTime? BiosDate { get; set; }

        public string Memory { get; set; }

        /// <summary>
        /// Kept alongside the text Memory field; the two are set independently.
        /// </summary>
        public long? RamInBytes { get; set; }

        public string CpuCoresDescription { get; set; }

        public string CpuName { get; set; }

        public int? CpuCount { get; set; }

        public int? CpuCores { get; set; }

        public int? CoreThreads { get; set; }

        public int? CpuLogical { get; set; }

        public bool? MultiThreading { get; set; }

        public int? CpuSpeed { get; set; }

        public DateTime? LastBootUpTime { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Same as <see cref="User"/>.
        /// </summary>
        public string LastLoggedOnUser
        {
            get { return User; }
        }

        public bool IsGuest { get; set; }

        /// <summary>
        /// The operating system's name contains "Server".
        /// </summary>
        public bool IsServerOs
        {
            // A null OS name gives false. The match is a case-insensitive substring anywhere in
            // the name, so "Microsoft Windows Server 2019 Standard" gives true, as does any name
            // containing "server".
            get { return OperatingSystem != null && OperatingSystem.Contains("Server", StringComparison.OrdinalIgnoreCase); }
        }

        public bool? IsVirtual { get; set; }

        /// <summary>
        /// "Virtual" or "Physical" from <see cref="IsVirtual"/>; null when unknown.
        /// </summary>
        public string IsVirtualString
        {
            get
            {
                // Unknown stays null rather than being reported as physical.
                if (!IsVirtual.HasValue)
                {
                    return null;
                }
                // Example: IsVirtual true gives "Virtual", and false gives "Physical".
                return IsVirtual.Value ? "Virtual" : "Physical";
            }
        }

        public bool IsExecutableOnly { get; set; }

        public string VirtualisationType { get; set; }

        public string Class { get; set; }

        public DateTime? WindowsInstallDate { get; set; }

        public string Battery { get; set; }

        public DateTime? LastSeenDate { get; set; }

        public bool? HyperVEnabled { get; set; }

        public int? Lcid { get; set; }

        public string LcidCode { get; set; }

        public string LcidName { get; set; }

        public string TimeZone { get; set; }

        public bool? MsSCL { get; set; }

        public string SystemSku { get; set; }

        /// <summary>
        /// Starts empty, so a computer with no disks collected shows an empty list, not null.
        /// </summary>
        public List<Disk> Disks { get; set; } = new List<Disk>();

        public List<NetworkAdapter> NetworkAdapters { get; set; } = new List<NetworkAdapter>();
    }

    /// <summary>
    /// A disk of a computer.
    /// </summary>
    public class Disk
    {
        public string Device { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// Size and Free are not nullable, so missing values read as 0.
        /// </summary>
        public long Size { get; set; }

        public long Free { get; set; }
    }

    /// <summary>
    /// A network adapter of a computer.
    /// </summary>
    public class NetworkAdapter
    {
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public int Index { get; set; }

        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public bool IsPhysical { get; set; }

        public bool IsEnabled { get; set; }

        public string MAC { get; set; }

        public string IPs { get; set; }

        public string Subnet { get; set; }

        public string Gateway { get; set; }

        public string DNS { get; set; }

        public bool DHCP { get; set; }
    }

    /// <summary>
    /// A virtual machine hosted on a computer.
    /// </summary>
    public class VirtualMachine
    {
        public string Name { get; set; }

        /// <summary>
        /// Plain int, so an unknown count reads as 0.
        /// </summary>
        public int vCpuCount { get; set; }

        public bool Enabled { get; set; }

        public DateTime? InstallDate { get; set; }
    }
}
