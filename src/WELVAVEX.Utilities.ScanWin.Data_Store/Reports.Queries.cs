/*
 * Turns scanned Computer records, and for the MSI reports MsiDataRecord rows from a database, into
 * flat report item lists. Each public method projects one collection per computer, such as
 * antivirus products, hardware, MSI files, installs, serials, usage, exe inventory, logs or
 * folders, into string-valued fields formatted with the ToXml* and EnumToDescription helpers. Some
 * methods fill a List up front. Others return lazy LINQ queries whose filters run again each time
 * the caller enumerates them. The MSI methods first drop computers whose InstallPath matches one
 * of three shared regexes. They then compare files between computers, or against database rows
 * labelled "UDM".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
// ReSharper disable UseStringInterpolation

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        #region Reports

        /// <summary>
        ///     Returns a list of Anti-Virus Report Stats items given a set of computers.
        /// </summary>
        public IEnumerable<AntiVirus_Report_Stats_Item> GetAntiVirusReportStats(IEnumerable<Computer> computers)
        {
            // Rows come out grouped by computer in DiscoveryName order, and each product keeps its
            // stored order within its computer. The list is filled at once, so later changes to
            // the computers do not affect the result.
            var list = new List<AntiVirus_Report_Stats_Item>();
            foreach (Computer computer in computers.OrderBy(o => o.DiscoveryName))
            {
                list.AddRange(from d in computer.AntiVirusProducts
                    select new AntiVirus_Report_Stats_Item
                    {
                        // Scan_Date uses the date-only formatter, while the alert, definition and
                        // expiration fields use the date-time formatter.
                        PC_Name = computer.DiscoveryName,
                        Scan_Date = d.ScanDate.ToXmlDateString(),
                        Product_Name = d.ProductName,
                        Agent_State = d.AgentState.EnumToDescription(),
                        Last_Alert_Date_Time = d.LastAlertDateTime.ToXmlDateTimeString(),
                        Last_Alert_Reference = d.LastAlertReference,
                        AV_Definition_Date = d.DefinitionDate.ToXmlDateTimeString(),
                        AV_Definition_Version = d.DefinitionVersion,
                        Source_Name = d.ProductSourceName,
                        Source_Version = d.ProductSourceVersion,
                        Product_Expiration_Time = d.ProductExpirationTime.ToXmlDateTimeString(),
                        Is_Enabled = d.IsEnabled.ToXmlBooleanString(),
                        Is_Activated = d.IsActivated.ToXmlBooleanString()
                    });
            }
            return list;
        }

        /// <summary>
        ///     Returns a list of Hardware Summary Report items given a set of computers.
        /// </summary>
        public IEnumerable<HardwareSummaryReportItem> GetHardwareSummaryReport(IEnumerable<Computer> computers)
        {
            // Computers without hardware data are skipped. Sorting happens after projection on
            // PC_Name, which is DiscoveryName, and the query stays lazy until enumerated.
            return (from d in computers
                where d.Hardware.Exists
                select new HardwareSummaryReportItem
                {
                    PC_Name = d.DiscoveryName,
                    Manufacturer = d.Hardware.Manufacturer,
                    Model = d.Hardware.Model,
                    Domain = d.Hardware.Domain,
                    OS_Name = d.Hardware.OsName,
                    OS_Version = d.Hardware.OsVersion,
                    OS_Architecture = d.Hardware.OsArchitecture.ToString(),
                    Service_Pack = d.Hardware.ServicePack,
                    Serial_Number = d.Hardware.Serial,
                    Product_Key = d.Hardware.ProductKey,
                    BIOS = d.Hardware.BiosVersion,
                    RAM = d.Hardware.Memory,
                    CPU = d.Hardware.CpuCoresDescription,
                    Last_Boot_UpTime = d.Hardware.LastBootUpTime.ToXmlDateTimeString(),
                    Logged_On_User = d.Hardware.LastLoggedOnUser,
                    Is_Guest = d.Hardware.IsGuest.ToString(),
                    Is_Server = d.Hardware.IsServerOs.ToString(),
                    Is_Virtual = d.Hardware.IsVirtual.ToString(),
                    Is_Executable_Only = d.Hardware.IsExecutableOnly.ToString(),
                    Collected_Date = d.LastSuccessfulScan.ToXmlDateTimeString(),
                    Data_Store_Version = d.DataStoreVersion,
                    Agent_Version = d.AgentVersion,
                    Node_ID = d.NodeId
                }).OrderBy(o => o.PC_Name);
        }


        /// <summary>
        ///     Returns a list of MSI Differences Report items given a set of computers.
        /// </summary>
        public IEnumerable<MSIDifferences_Report_Items> GetMsiDiffReport(IEnumerable<MsiDataRecord> dbFileInfo,
            IEnumerable<Computer> computers)
        {
            // A whole computer is dropped when its InstallPath matches SystemRoot, Fonts or
            // Machine64. The list is materialized because the nested queries below enumerate it
            // many times.
            List<Computer> filtered = computers.Where(
                w => !Regexs.SystemRoot.IsMatch(w.InstallPath) && !Regexs.Fonts.IsMatch(w.InstallPath) &&
                     !Regexs.Machine64.IsMatch(w.InstallPath)).ToList();


            // Find differences ...
            IEnumerable<IEnumerable<MSIDifferences_Report_Items>> fileWithPath =
                from d1 in filtered
                from d2 in filtered
                select
                    from s1 in d1.MsiFiles
                    from s2 in d2.MsiFiles
                    where s2.InstallPath.Equals(s1.InstallPath) &&
                          s2.File.Path.Equals(s1.File.Path) &&
                          !d1.IsWaterMarked &&
                          !string.IsNullOrWhiteSpace(s2.File.Sha256Hash) &&
                          !s2.File.Path.StartsWith("%WindowsFolder%", StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.File.Path.StartsWith("%Fonts%", StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.InstallPath.StartsWith(@"%ProgramFiles(Platform64)%\Common Files\Adobe",
                              StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.File.Path.StartsWith(
                              @"%ProgramFiles(Platform64)%\Common Files\Adobe",
                              StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.File.Path.StartsWith(
                              @"%LocalAppDataFolder%\Adobe",
                              StringComparison.InvariantCultureIgnoreCase) &&
                          (!s1.File.Sha256Hash.Equals(s2.File.Sha256Hash, StringComparison.CurrentCulture) ||
                           !s1.File.ModifiedDate.ToXmlDateTimeString()
                                .Equals(s2.File.ModifiedDate.ToXmlDateTimeString(),
                                    StringComparison.CurrentCulture) ||
                           !s1.File.ModifiedBy.Equals(s2.File.ModifiedBy, StringComparison.CurrentCulture))
                    select new MSIDifferences_Report_Items
                    {
                        // The Basic_ columns describe d1/s1 and the Analytic_ columns describe
                        // d2/s2. The PC name falls back to MdmId when PdmName is null.
                        Basic_PC_Name = d1.PdmName ?? d1.MdmId,
                        Basic_Discovery_Name = d1.DiscoveryName,
                        Basic_Product_Name = d1.Name,
                        Basic_Tool = d1.ToolIdentifier,
                        Basic_Domain = d1.Hardware.Domain,
                        Basic_File_Path = s1.File.Path,
                        Basic_File_Name = s1.File.Name,
                        Basic_Length = s1.File.Length.ToString(),
                        Basic_Hash = s1.File.Sha256Hash,
                        Basic_Modified_Date = s1.File.ModifiedDate.ToXmlDateTimeString(),
                        Basic_Modified_By = s1.File.ModifiedBy,
                        Basic_Is_Folder = s1.File.IsFolder.ToXmlBooleanString(),
                        Analytic_PC_Name = d2.PdmName ?? d2.MdmId,
                        Analytic_Discovery_Name = d2.DiscoveryName,
                        Analytic_Product_Name = d2.Name,
                        Analytic_Tool = d2.ToolIdentifier,
                        Analytic_Domain = d2.Hardware.Domain,
                        Analytic_File_Path = s2.File.Path,
                        Analytic_File_Name = s2.File.Name,
                        Analytic_Length = s2.File.Length.ToString(),
                        Analytic_Hash = s2.File.Sha256Hash,
                        Analytic_Modified_Date = s2.File.ModifiedDate.ToXmlDateTimeString(),
                        Analytic_Modified_By = s2.File.ModifiedBy,
                        Analytic_Is_Folder = s2.File.IsFolder.ToXmlBooleanString()
                    };
            // The pairing covers every ordered pair of filtered computers, including a computer
            // paired with itself. So one differing file on A and B gives both an (A,B) row and a
            // (B,A) row. A pair matches when InstallPath and File.Path are ordinally equal, d1 is
            // not watermarked, s2 has a hash, and s2 is outside the excluded path prefixes. Then
            // the hash, the formatted modified date or ModifiedBy must differ. ToArray runs this
            // once, because the name-only query checks these rows for every candidate. The work
            // grows with the square of both the computer count and the file count.
            MSIDifferences_Report_Items[] filesWithPaths = fileWithPath.SelectMany(x => x).ToArray();


            // Find differences in MSI's at os file names without any path
            IEnumerable<IEnumerable<MSIDifferences_Report_Items>> files =
                from d1 in filtered
                from d2 in filtered
                select
                    from s1 in d1.MsiFiles
                    from s2 in d2.MsiFiles
                    where s2.File.Name.Equals(s1.File.Name, StringComparison.InvariantCultureIgnoreCase) &&
                          !d1.IsWaterMarked &&
                          !string.IsNullOrWhiteSpace(s2.File.Sha256Hash) &&
                          !filesWithPaths.Any(w =>
                              w.Basic_PC_Name.Equals(d1.PdmName ?? d1.MdmId) &&
                              w.Analytic_PC_Name.Equals(d2.PdmName ?? d2.MdmId) &&
                              w.Basic_File_Path.Equals(s1.File.Path)) &&
                          (!s1.File.Sha256Hash.Equals(s2.File.Sha256Hash, StringComparison.CurrentCulture) ||
                           !s1.File.ModifiedDate.ToXmlDateTimeString()
                                .Equals(s2.File.ModifiedDate.ToXmlDateTimeString(),
                                    StringComparison.CurrentCulture) ||
                           !s1.File.ModifiedBy.Equals(s2.File.ModifiedBy, StringComparison.CurrentCulture))
                    select new MSIDifferences_Report_Items
                    {
                        // This is the name-only pass. Files pair when their names match ignoring
                        // case, whatever their paths, and the prefix exclusions are not applied. A
                        // pair is skipped if filesWithPaths already holds a row with the same two
                        // PC names and s1's path. For example, "a.dll" under path X on A and
                        // "A.DLL" under path Y on B, with different hashes, appear only here.
                        Basic_PC_Name = d1.PdmName ?? d1.MdmId,
                        Basic_Discovery_Name = d1.DiscoveryName,
                        Basic_Product_Name = d1.Name,
                        Basic_Tool = d1.ToolIdentifier,
                        Basic_Domain = d1.Hardware.Domain,
                        Basic_File_Path = s1.File.Path,
                        Basic_File_Name = s1.File.Name,
                        Basic_Length = s1.File.Length.ToString(),
                        Basic_Hash = s1.File.Sha256Hash,
                        Basic_Modified_Date = s1.File.ModifiedDate.ToXmlDateTimeString(),
                        Basic_Modified_By = s1.File.ModifiedBy,
                        Basic_Is_Folder = s1.File.IsFolder.ToXmlBooleanString(),
                        Analytic_PC_Name = d2.PdmName ?? d2.MdmId,
                        Analytic_Discovery_Name = d2.DiscoveryName,
                        Analytic_Product_Name = d2.Name,
                        Analytic_Tool = d2.ToolIdentifier,
                        Analytic_Domain = d2.Hardware.Domain,
                        Analytic_File_Path = s2.File.Path,
                        Analytic_File_Name = s2.File.Name,
                        Analytic_Length = s2.File.Length.ToString(),
                        Analytic_Hash = s2.File.Sha256Hash,
                        Analytic_Modified_Date = s2.File.ModifiedDate.ToXmlDateTimeString(),
                        Analytic_Modified_By = s2.File.ModifiedBy,
                        Analytic_Is_Folder = s2.File.IsFolder.ToXmlBooleanString()
                    };
            // This stays lazy and is enumerated once by the final ToArray.
            IEnumerable<MSIDifferences_Report_Items> filesWith = files.SelectMany(x => x);


            // Look in database Additional MSI Files as well
            if (dbFileInfo.Any())
            {
                // Do a double select of computers with the file properties joining the output items into a list.
                IEnumerable<MSIDifferences_Report_Items> joinedFileItems =
                    from d1 in filtered
                    from s1 in d1.MsiFiles
                    from s2 in dbFileInfo
                    where s2.InstallPath.Equals(s1.InstallPath) &&
                          s2.File.Path.Equals(s1.File.Path) &&
                          !d1.IsWaterMarked &&
                          !string.IsNullOrWhiteSpace(s2.File.Sha256Hash) &&
                          !s2.InstallPath.StartsWith(@"%ProgramFiles(Platform64)%\Common Files\Adobe",
                              StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.File.Path.StartsWith(@"%ProgramFiles(Platform64)%\Common Files\Adobe",
                              StringComparison.InvariantCultureIgnoreCase) &&
                          !s2.File.Path.StartsWith(
                              @"%LocalAppDataFolder%\Adobe", StringComparison.InvariantCultureIgnoreCase) &&
                          (s1.File.Sha256Hash != s2.File.Sha256Hash || s1.File.Path != s2.File.Path)
                    select new MSIDifferences_Report_Items
                    {
                        // Compares each filtered computer's MSI files with database rows of the
                        // same InstallPath and File.Path. The Analytic_ side is labelled "UDM".
                        // Because the paths already match, a row appears only when the hashes
                        // differ under ordinal !=, where two null hashes count as equal.
                        Basic_PC_Name = d1.PdmName ?? d1.MdmId,
                        Basic_Discovery_Name = d1.DiscoveryName,
                        Basic_Product_Name = d1.Name,
                        Basic_Tool = d1.ToolIdentifier,
                        Basic_Domain = d1.Hardware.Domain,
                        Basic_File_Path = s1.File.Path,
                        Basic_File_Name = s1.File.Name,
                        Basic_Length = s1.File.Length.ToString(),
                        Basic_Hash = s1.File.Sha256Hash,
                        Basic_Modified_Date = s1.File.ModifiedDate.ToXmlDateTimeString(),
                        Basic_Modified_By = s1.File.ModifiedBy,
                        Basic_Is_Folder = s1.File.IsFolder.ToXmlBooleanString(),
                        Analytic_PC_Name = "UDM",
                        Analytic_Discovery_Name = "UDM",
                        Analytic_Product_Name = s2.ProductName,
                        Analytic_Tool = s2.ToolInfo.Identifier,
                        Analytic_Domain = "UDM",
                        Analytic_File_Path = s2.File.Path,
                        Analytic_File_Name = s2.File.Name,
                        Analytic_Length = s2.File.Length.ToString(),
                        Analytic_Hash = s2.File.Sha256Hash,
                        Analytic_Modified_Date = s2.File.ModifiedDate.ToXmlDateTimeString(),
                        Analytic_Modified_By = s2.File.ModifiedBy,
                        Analytic_Is_Folder = s2.File.IsFolder.ToXmlBooleanString()
                    };


                // Output order is database rows, then name-only rows, then path rows. ToArray
                // forces the whole comparison here.
                return joinedFileItems.Concat(filesWith.Concat(filesWithPaths)).ToArray();
            }

            // Without database rows, the name-only differences come first, then the path
            // differences.
            return filesWith.Concat(filesWithPaths).ToArray();
        }


        /// <summary>
        ///     Returns a list of MSI Report items given a set of computers.
        /// </summary>
        public IEnumerable<MSIReport_Items> GetMsiReport(IEnumerable<MsiDataRecord> dbFileInfo,
            IEnumerable<Computer> computers)
        {
            // Filter out unwanted file types
            List<Computer> filtered = computers.Where(
                w => !Regexs.SystemRoot.IsMatch(w.InstallPath) &&
                     !Regexs.Fonts.IsMatch(w.InstallPath) &&
                     !Regexs.Machine64.IsMatch(w.InstallPath)).ToList();


            // Get a running list of exe's found on machines with locations of the files
            IEnumerable<MSIReport_Items> localInventory =
                from d in filtered
                from s in d.MsiFiles
                select new MSIReport_Items
                {
                    // Emits one row per MSI file on every filtered computer, and watermarked
                    // computers are not excluded here. The query is lazy, so each Any call below
                    // enumerates it again for every database row.
                    Basic_PC_Name = d.PdmName ?? d.MdmId,
                    Basic_Discovery_Name = d.DiscoveryName,
                    Basic_Product_Name = d.Name,
                    Basic_Tool = d.ToolIdentifier,
                    Basic_Domain = d.Hardware.Domain,
                    Basic_File_Path = s.File.Path,
                    Basic_File_Name = s.File.Name,
                    Basic_Version = s.ProductVersion,
                    Basic_Length = s.File.Length.ToString(),
                    Basic_Hash = s.File.Sha256Hash,
                    Basic_Modified_Date = s.File.ModifiedDate.ToXmlDateTimeString(),
                    Basic_Modified_By = s.File.ModifiedBy,
                    Basic_Is_Folder = s.File.IsFolder.ToXmlBooleanString()
                };

            // Select exists shows where "Left" side exists. Negation of that shows file that "Left" doesn't exist.
            return localInventory.Concat(from d in dbFileInfo
                where
                    (!localInventory.Any(w => d.File.Sha256Hash.Equals(w.Basic_Hash)) ||
                    !localInventory.Any(w =>
                        d.File.Sha256Hash.Equals(w.Basic_Hash) &&
                        d.File.ModifiedDate.ToXmlDateTimeString().Equals(w.Basic_Modified_Date) &&
                        d.File.Sha256Hash.Equals(w.Basic_Hash) &&
                        d.File.Path.Equals(w.Basic_File_Path))) &&
                    !d.InstallPath.StartsWith(@"%ProgramFiles(Platform64)%\Common Files\Adobe",
                        StringComparison.InvariantCultureIgnoreCase) &&
                    !d.File.Path.StartsWith(@"%ProgramFiles(Platform64)%\Common Files\Adobe",
                        StringComparison.InvariantCultureIgnoreCase) &&
                    !d.File.Path.StartsWith(@"%LocalAppDataFolder%\Adobe",
                        StringComparison.InvariantCultureIgnoreCase)
                select new MSIReport_Items
                {
                    // A database row is added when no local row has its hash, or when no local row
                    // matches its hash, formatted modified date and path together. It must also
                    // lie outside the excluded prefixes. For example, a hash found locally only at
                    // a different path is still added. Added rows carry "UDM" in the name and
                    // domain columns.
                    Basic_PC_Name = "UDM",
                    Basic_Discovery_Name = "UDM",
                    Basic_Product_Name = d.ProductName,
                    Basic_Tool = d.ToolInfo.Identifier,
                    Basic_Domain = "UDM",
                    Basic_File_Path = d.File.Path,
                    Basic_File_Name = d.File.Name,
                    Basic_Version = d.ProductVersion,
                    Basic_Length = d.File.Length.ToString(),
                    Basic_Hash = d.File.Sha256Hash,
                    Basic_Modified_Date = d.File.ModifiedDate.ToXmlDateTimeString(),
                    Basic_Modified_By = d.File.ModifiedBy,
                    Basic_Is_Folder = d.File.IsFolder.ToXmlBooleanString()
                });
        }

        /// <summary>
        ///     Returns a list of MSI Stats Report items given a set of computers.
        /// </summary>
        public IEnumerable<MSIStats_Report_Item> GetMsiStatsReport(IEnumerable<MsiDataRecord> dbFileInfo,
            IEnumerable<Computer> computers)
        {
            var list = new List<MSIStats_Report_Item>();
            // Computers are visited in DiscoveryName order and watermarked installs are skipped.
            foreach (Computer computer in computers.OrderBy(o => o.DiscoveryName))
            {
                list.AddRange(from d in computer.MsiInstalls
                    where !d.IsWaterMarked
                    select new MSIStats_Report_Item
                    {
                        // The base version is InstalledVersion, else InstalledMsiVersion, else
                        // empty, and UpdateVersion is appended with no separator. For example,
                        // "10.0" with "SP1" gives "10.0SP1", and two nulls give an empty string.
                        PC_Name = computer.DiscoveryName,
                        Scan_Date = d.LastSuccessfulScan.ToXmlDateString(),
                        Product_Name = d.Name,
                        Version =
                            (d.InstalledVersion ?? d.InstalledMsiVersion ?? string.Empty) + (d.UpdateVersion ?? string.Empty),
                        Found_X64 = d.IsX64.ToXmlBooleanString(),
                        Installed_Date = d.InstallDate.ToXmlDateTimeString(),
                        EXE_Name = string.Empty,
                        EXE_Version = string.Empty,
                        EXE_Hash = string.Empty,
                        EXE_ModifiedDate = string.Empty,
                        EXE_ModifiedBy = string.Empty
                    });
            }
            // OrderBy is stable, so rows for the same product keep their DiscoveryName order.
            return list.OrderBy(o => o.Product_Name);
        }

        /// <summary>
        ///     Returns a list of MSI Vulnerability Report items given a set of computers.
        /// </summary>
        public IEnumerable<MSIVulnerability_Report_Items> GetMsiSystemReport(IEnumerable<MsiDataRecord> dbFileInfo,
            IEnumerable<Computer> computers)
        {
            // Filter out unwanted file types
            List<Computer> filtered =
                computers.Where(
                    w =>
                        !Regexs.SystemRoot.IsMatch(w.InstallPath) && !Regexs.Fonts.IsMatch(w.InstallPath) &&
                        !Regexs.Machine64.IsMatch(w.InstallPath)).ToList();


            // Get a running list of exe's found on machines with locations of the files
            IEnumerable<MSIVulnerability_Report_Items> localInventory =
                from d in filtered
                where !d.IsWaterMarked
                from s in d.MsiFiles
                select new MSIVulnerability_Report_Items
                {
                    // Only non-watermarked computers contribute, and the flag column comes from
                    // the computer's IsFound.
                    Basic_Product_Name = d.Name,
                    Basic_File_Path = s.File.Path,
                    Basic_File_Name = s.File.Name,
                    Is_Publisher_Adobe = d.IsFound.ToXmlBooleanString()
                };

            // Select exists shows where "Left" side exists. Negation of that shows file that "Left" doesn't exist.
            return localInventory.Concat(from d in dbFileInfo
                where
                    !localInventory.Any(w =>
                        d.File.Path.Equals(w.Basic_File_Path) &&
                        d.File.Name.Equals(w.Basic_File_Name)
                    )
                select new MSIVulnerability_Report_Items
                {
                    // A database row is added only when no local row has the same File.Path and
                    // File.Name under ordinal equality. Added rows always carry "True" in the flag
                    // column. The local query is re-run for each database row.
                    Basic_Product_Name = d.ProductName,
                    Basic_File_Path = d.File.Path,
                    Basic_File_Name = d.File.Name,
                    Is_Publisher_Adobe = "True"
                });
        }


        /// <summary>
        ///     Returns a list of MSI Upload Report items given a set of computers.
        /// </summary>
        public IEnumerable<Generalized_HardwareProduct_Report_Items> GetMsiUploadReport(
            IEnumerable<Computer> computers)
        {
            // Uses the same InstallPath regex filter as the other MSI reports.
            List<Computer> filtered =
                computers.Where(
                    w =>
                        !Regexs.SystemRoot.IsMatch(w.InstallPath) && !Regexs.Fonts.IsMatch(w.InstallPath) &&
                        !Regexs.Machine64.IsMatch(w.InstallPath)).ToList();

            // Emits one row per MSI file of each non-watermarked computer, unsorted and lazy.
            // Product_Name comes from the computer's Name, not from the file.
            IEnumerable<Generalized_HardwareProduct_Report_Items> localInventory =
                from d in filtered
                where !d.IsWaterMarked
                from s in d.MsiFiles
                select new Generalized_HardwareProduct_Report_Items
                {
                    Product_Name = d.Name,
                    File_Path = s.File.Path,
                    File_Name = s.File.Name,
                    Version = s.ProductVersion,
                    Length = s.File.Length.ToString(),
                    Hash = s.File.Sha256Hash,
                    Modified_Date = s.File.ModifiedDate.ToXmlDateTimeString(),
                    Modified_By = s.File.ModifiedBy
                };

            return localInventory;
        }


        /// <summary>
        ///     Returns a list of Operating System Report items given a set of computers.
        /// </summary>
        public IEnumerable<HardwareReportItem> GetOsReport(IEnumerable<Computer> computers)
        {
            // Like the hardware summary, this keeps computers with hardware data and sorts on
            // PC_Name, but it returns fewer columns.
            return (from d in computers
                where d.Hardware.Exists
                select new HardwareReportItem
                {
                    PC_Name = d.DiscoveryName,
                    Manufacturer = d.Hardware.Manufacturer,
                    Model = d.Hardware.Model,
                    OS_Name = d.Hardware.OsName,
                    OS_Version = d.Hardware.OsVersion,
                    Architecture = d.Hardware.OsArchitecture.ToString(),
                    Service_Pack = d.Hardware.ServicePack,
                    Last_Boot_Up_Time = d.Hardware.LastBootUpTime.ToXmlDateTimeString(),
                    Last_Logged_on_User = d.Hardware.LastLoggedOnUser,
                    Collected_Date = d.LastSuccessfulScan.ToXmlDateTimeString(),
                    Agent_Version = d.AgentVersion,
                    Node_ID = d.NodeId
                }).OrderBy(o => o.PC_Name);
        }


        /// <summary>
        ///     Returns a list of Select Software Upload items given a set of computers.
        /// </summary>
        public IEnumerable<MSIGeneralizedHardwareProduct_Report_Items> GetMsiGeneralizedHardwareProductReport(
            IEnumerable<Computer> computers)
        {
            // Computers are taken in DiscoveryName order, skipping watermarked ones. Installs are
            // kept when their Vendor equals the literal ignoring case, and a null Vendor throws.
            // SKU_Number comes from the computer's OsSku, not from the install.
            return (from d in computers.OrderBy(o => o.DiscoveryName)
                where !d.IsWaterMarked
                from s in d.MsiInstalls
                where s.Vendor.Equals("Adobe", StringComparison.InvariantCultureIgnoreCase)
                select new MSIGeneralizedHardwareProduct_Report_Items
                {
                    PC_Name = d.DiscoveryName,
                    Acquired_Date = d.LastSuccessfulScan.ToXmlDateTimeString(),
                    Vendor = s.Vendor,
                    Product_Name = s.Name,
                    Version = s.InstalledVersion,
                    Serial_Number = s.SerialNumber,
                    SKU_Number = d.OsSku
                });
        }


        /// <summary>
        ///     Returns a list of Select Software Report items given a set of computers.
        /// </summary>
        public IEnumerable<SoftwareInstallationReportItem> GetSoftwareInstallationReport(
            IEnumerable<Computer> computers)
        {
            // Computers keep the caller's order, and each computer's installs are sorted by
            // Publisher and then Product.
            var list = new List<SoftwareInstallationReportItem>();
            foreach (Computer c in computers)
            {
                list.AddRange(from d in c.SoftwareInstalls.OrderBy(o => o.Publisher).ThenBy(o => o.Product)
                    select new SoftwareInstallationReportItem
                    {
                        // Is_Vendor_Application is always "False" in this report.
                        PC_Name = c.Name,
                        Source = d.Source.EnumToDescription(),
                        Domain = c.Hardware.Domain,
                        Publisher = d.Publisher,
                        Product = d.Product,
                        Version = d.Version,
                        Language = d.Language,
                        Architecture = d.Architecture,
                        Installation_Location = d.InstallPath,
                        Installation_Date = d.InstallDate.ToXmlDateString(),
                        Uninstall_Key = d.UninstKey,
                        Registry_Path = d.HkeyPath,
                        Registry_Value = d.HkeyValue,
                        Scan_Date = d.ScanDate.ToXmlDateTimeString(),
                        Exists = d.Exists.ToXmlBooleanString(),
                        Is_Heuristic = d.IsHeuristic.ToXmlBooleanString(),
                        Is_Vendor_Application = "False"
                    });
            }
            return list;
        }


        /// <summary>
        ///     Returns a list of Software Usage report items given a set of computers.
        /// </summary>
        public IEnumerable<SoftwareUsageReportItem> GetSoftwareUsageReport(IEnumerable<Computer> computers)
        {
            // Drops file names that match NonUsageApps and the two installer names, which are
            // compared case-sensitively. Is_Open is true for every state except WasLaunched.
            return (from d in computers
                from s in d.SoftwareUsages
                where !Regexs.NonUsageApps.IsMatch(s.File.Name) && !s.File.Name.Equals("instmsia.exe") &&
                      !s.File.Name.Equals("instmsiw.exe")
                select new SoftwareUsageReportItem
                {
                    PC_Name = d.Name,
                    File_Name = s.File.Name,
                    Last_Modified_Date = s.File.ModifiedDate.ToXmlDateString(),
                    Is_Open = s.State != SoftwareState.WasLaunched
                });
        }


        /// <summary>
        ///     Returns a list of Select Software Report items given a computer.
        ///     This is solely for the patch verification program.
        /// </summary>
        public IEnumerable<ExeDataRecord> GetSpecificItem(IEnumerable<Computer> computers)
        {
            // Names must match one of the fixed list exactly, ignoring case. Each hit carries a
            // new ExeInventoryRecord that sets only the six listed fields, together with the
            // computer's name (PdmName or MdmId), hardware and agent version.
            return (from d in computers
                from s in d.ExeInventory
                where s.File.Name.Equals("AcroRd32.exe", StringComparison.InvariantCultureIgnoreCase) ||
                      s.File.Name.Equals("AcroRd64.exe", StringComparison.InvariantCultureIgnoreCase) ||
                      s.File.Name.Equals("AdobeARM.exe", StringComparison.InvariantCultureIgnoreCase) ||
                      s.File.Name.Equals("Acrotray.exe", StringComparison.InvariantCultureIgnoreCase) ||
                      s.File.Name.Equals("windows-kb841290-x86-enu.exe", StringComparison.InvariantCultureIgnoreCase) ||
                      s.File.Name.Equals("windows6.1-kb2670838-x64.msu", StringComparison.InvariantCultureIgnoreCase)
                select new ExeDataRecord
                {
                    ExeInventoryRecord = new ExeInventoryRecord
                    {
                        File = s.File,
                        ProductName = s.ProductName,
                        ProductVersion = s.ProductVersion,
                        LastSuccessfulScan = s.LastSuccessfulScan,
                        ScanCount = s.ScanCount,
                        InstallPath = s.InstallPath
                    },
                    Name = d.PdmName ?? d.MdmId,
                    Hardware = d.Hardware,
                    AgentVersion = d.AgentVersion
                });
        }


        /// <summary>
        ///     Returns a list of Select Software Upload items given a set of computers.
        /// </summary>
        public IEnumerable<Generalized_HardwareProduct_Report_Items> GetGeneralizedHardwareProductReport(
            IEnumerable<Computer> computers)
        {
            // Computers are taken in DiscoveryName order. The first path test ignores case, but
            // the three Contains tests are case-sensitive. Files matching either name regex, and
            // virtually installed entries, are dropped. Product_Name is the computer's Name.
            return (from d in computers.OrderBy(o => o.DiscoveryName)
                from s in d.ExeInventory
                where !s.File.Path.StartsWith(
                          "%LocalAppDataFolder%\\Microsoft", StringComparison.InvariantCultureIgnoreCase) &&
                      !Regexs.PublisherBlackList.IsMatch(s.File.Name) &&
                      !Regexs.AcrobatProduct.IsMatch(s.File.Name) &&
                      !s.File.Path.Contains(@"%CommonAppDataFolder%\Microsoft\") &&
                      !s.File.Path.Contains(@"%CommonAppDataFolder%\USOPrivate\") &&
                      !s.File.Path.Contains(@"Microsoft.NET") &&
                      !s.State.Equals(SoftwareState.WasVirtuallyInstalled)
                select new Generalized_HardwareProduct_Report_Items
                {
                    Product_Name = d.Name,
                    File_Path = s.File.Path,
                    File_Name = s.File.Name,
                    Version = s.ProductVersion,
                    Length = s.File.Length.ToString(),
                    Hash = s.File.Sha256Hash,
                    Modified_Date = s.File.ModifiedDate.ToXmlDateTimeString(),
                    Modified_By = s.File.ModifiedBy
                });
        }


        /// <summary>
        ///     Returns a generalized Hardware Product Install Report
        /// </summary>
        public IEnumerable<Generalized_HardwareProduct_Install_Report_Items> GetGeneralizedHardwareProductInstallReport(
            IEnumerable<Computer> computers)
        {
            // Uses the same filter as the previous method, but with the computers unsorted.
            // Install_Date is the file's modified date, not a recorded install date.
            return (from d in computers
                from s in d.ExeInventory
                where !s.File.Path.StartsWith(
                          "%LocalAppDataFolder%\\Microsoft", StringComparison.InvariantCultureIgnoreCase) &&
                      !Regexs.PublisherBlackList.IsMatch(s.File.Name) &&
                      !Regexs.AcrobatProduct.IsMatch(s.File.Name) &&
                      !s.File.Path.Contains(@"%CommonAppDataFolder%\Microsoft\") &&
                      !s.File.Path.Contains(@"%CommonAppDataFolder%\USOPrivate\") &&
                      !s.File.Path.Contains(@"Microsoft.NET") &&
                      !s.State.Equals(SoftwareState.WasVirtuallyInstalled)
                select new Generalized_HardwareProduct_Install_Report_Items
                {
                    Product_Name = d.Name,
                    File_Path = s.File.Path,
                    Product_Version = s.ProductVersion,
                    Install_Date = s.File.ModifiedDate.ToXmlDateTimeString(),
                    Agent_Version = d.AgentVersion,
                    Acquired_Date = d.LastSuccessfulScan.ToXmlDateTimeString()
                });
        }

        /// <summary>
        ///     Returns a list of Select Software Report items given a set of computers.
        /// </summary>
        public IEnumerable<SpecialSoftwareReportItem> GetSpecialSoftwareReport(IEnumerable<Computer> computers)
        {
            // The four prefix tests use culture-sensitive, case-sensitive StartsWith, so
            // "Schedule.exe" is not excluded by "sch". Only "SmppDriver.exe" is compared ignoring
            // case.
            IEnumerable<SpecialSoftwareReportItem> localInventory =
                from d in computers.OrderBy(o => o.DiscoveryName)
                from s in d.ExeInventory
                where !s.File.Path.StartsWith(
                          "%LocalAppDataFolder%\\Microsoft", StringComparison.InvariantCultureIgnoreCase) &&
                      !s.File.Name.StartsWith("sch") &&
                      !s.File.Name.StartsWith("fnt") &&
                      !s.File.Name.StartsWith("SSP") &&
                      !s.File.Name.StartsWith("tst") &&
                      !s.File.Name.Equals("SmppDriver.exe", StringComparison.InvariantCultureIgnoreCase) &&
                      !Regexs.ScanWinProcesses.IsMatch(s.File.Name)
                select new SpecialSoftwareReportItem
                {
                    Computer_Name = d.PdmName ?? d.MdmId,
                    Discovery_Name = d.DiscoveryName,
                    Product_Name = s.ProductName,
                    File_Path = s.File.Path,
                    File_Name = s.File.Name,
                    Version = s.ProductVersion,
                    Length = s.File.Length.ToString(),
                    Hash = s.File.Sha256Hash,
                    Modified_Date = s.File.ModifiedDate.ToXmlDateTimeString(),
                    Modified_By = s.File.ModifiedBy
                };

            // The query is lazy and is not materialized before it is returned.
            return localInventory;
        }

        /// <summary>
        ///     Returns a list of Select Software Installation device-specific report items given a set of computers.
        /// </summary>
        public IEnumerable<AutodeskScoutItem> GetSoftwareInstalledReport(IEnumerable<Computer> computers)
        {
            // Installs whose Publisher contains the literal, ignoring case, are kept in stored
            // order within each computer. Computers are in DiscoveryName order, and SelectMany
            // flattens them while keeping that order. Source is fixed to "MSI".
            return computers.OrderBy(o => o.DiscoveryName).Select(c => c.SoftwareInstalls
                .Where(w => w.Publisher.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase))
                .Select(s => new AutodeskScoutItem
                {
                    PC_Name = c.Name,
                    Source = "MSI",
                    Domain = c.Hardware.Domain,
                    Autodesk_Products = s.Product,
                    Version = s.Version,
                    Installation_Location = s.InstallPath,
                    Installation_Date = s.InstallDate.ToXmlDateString(),
                    Query_Date = s.ScanDate.ToXmlDateTimeString()
                })).SelectMany(o => o);
        }

        /// <summary>
        ///     Returns a list of Select Software Installation device-specific report items given a set of computers.
        /// </summary>
        public IEnumerable<AutodeskScoutItem> GetSoftwareSerialReport(IEnumerable<Computer> computers)
        {
            // The Publisher equality filter makes the Publisher sort constant, so rows within a
            // computer follow Description. Bundle_Code is blank when it equals ProductCode after
            // ToUpper, so "{ab}" against "{AB}" gives empty, and so do two nulls. A null
            // BundleCode beside a non-null ProductCode stays null.
            return computers.OrderBy(o => o.DiscoveryName).Select(
                c => c.SerialNumbers.Where(w => w.Publisher.Equals("Autodesk", StringComparison.InvariantCultureIgnoreCase)).OrderBy(o => o.Publisher).ThenBy(o => o.Description).Select(s => new AutodeskScoutItem
                {
                    PC_Name = c.Name,
                    Domain = c.Hardware.Domain,
                    Source = "Serial",
                    Autodesk_Products = s.Product,
                    Version = s.Version,
                    Serial_Number = s.Serial,
                    Installation_Type = s.Type,
                    Product_Code = s.ProductCode,
                    Bundle_Code =
                        s.BundleCode?.ToUpper() != s.ProductCode?.ToUpper()
                            ? s.BundleCode
                            : string.Empty,
                    Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString()
                })).SelectMany(o => o);
        }

        /// <summary>
        ///     Returns a list of Software Log items given a set of computers.
        /// </summary>
        public IEnumerable<SoftwareLogReportItems> GetSoftwareLogReport(IEnumerable<Computer> computers)
        {
            // Each computer's logs are sorted by Publisher and then ProductName before being
            // added.
            var list = new List<SoftwareLogReportItems>();
            foreach (Computer computer in computers)
            {
                list.AddRange(from d in computer.ExeLogs.OrderBy(o => o.Publisher).ThenBy(o => o.ProductName)
                    select new SoftwareLogReportItems
                    {
                        PC_Name = computer.Name,
                        Date = d.ExecutionDate.ToXmlDateTimeString(),
                        Publisher = d.Publisher,
                        Product_Name = d.ProductName,
                        Product_Version = d.ProductVersion,
                        Length = d.File.Length.ToString(),
                        Hash = d.File.Sha256Hash,
                        Modified_Date = d.File.ModifiedDate.ToXmlDateTimeString(),
                        Modified_By = d.File.ModifiedBy
                    });
            }
            // The stable sort regroups all rows by Publisher. Within one publisher, rows keep the
            // computer order and then the product order.
            return list.OrderBy(o => o.Publisher);
        }
        #endregion


        #region Report Data Actions

        /// <summary>
        ///     Returns a list of Select Inventory Report items given a computer.
        /// </summary>
        public IEnumerable<AutodeskScoutItem> GetSoftwareInstalledReport(Computer computer)
        {
            // This is the single-computer form of the installed-software report, with the same
            // publisher filter. It is lazy and keeps the stored install order.
            return
                computer.SoftwareInstalls
                    .Where(w => w.Publisher.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase))
                    .Select(s => new AutodeskScoutItem
                    {
                        PC_Name = computer.Name,
                        Source = "MSI",
                        Domain = computer.Hardware.Domain,
                        Autodesk_Products = s.Product,
                        Version = s.Version,
                        Installation_Location = s.InstallPath,
                        Installation_Date = s.InstallDate.ToXmlDateString(),
                        Query_Date = s.ScanDate.ToXmlDateTimeString()
                    });
        }

        /// <summary>
        ///     Returns a list of Select Inventory Report items given a computer.
        /// </summary>
        public IEnumerable<AutodeskScoutItem> GetSoftwareSerialReport(Computer computer)
        {
            // This is the single-computer form of the serial report, with the same Bundle_Code
            // rule.
            return
                computer.SerialNumbers.Where(w => w.Publisher.Equals("Autodesk", StringComparison.InvariantCultureIgnoreCase)).OrderBy(o => o.Publisher).ThenBy(o => o.Description).Select(s => new AutodeskScoutItem
                {
                    PC_Name = computer.Name,
                    Domain = computer.Hardware.Domain,
                    Source = "Serial",
                    Autodesk_Products = s.Product,
                    Version = s.Version,
                    Serial_Number = s.Serial,
                    Installation_Type = s.Type,
                    Product_Code = s.ProductCode,
                    Bundle_Code =
                        s.BundleCode?.ToUpper() != s.ProductCode?.ToUpper()
                            ? s.BundleCode
                            : string.Empty,
                    Query_Date = computer.LastSuccessfulScan.ToXmlDateTimeString()
                });
        }

        /// <summary>
        ///     Returns a list of Select Software Log items given a computer.
        /// </summary>
        public IEnumerable<SoftwareLogReportItems> GetSoftwareLogReport(Computer computer)
        {
            // Lazy, with logs ordered by Publisher and then ProductName.
            return
                computer.ExeLogs.OrderBy(o => o.Publisher).ThenBy(o => o.ProductName)
                    .Select(d => new SoftwareLogReportItems
                    {
                        PC_Name = computer.Name,
                        Date = d.ExecutionDate.ToXmlDateTimeString(),
                        Publisher = d.Publisher,
                        Product_Name = d.ProductName,
                        Product_Version = d.ProductVersion,
                        Length = d.File.Length.ToString(),
                        Hash = d.File.Sha256Hash,
                        Modified_Date = d.File.ModifiedDate.ToXmlDateTimeString(),
                        Modified_By = d.File.ModifiedBy
                    }
                    );
        }
        #endregion


        #region Various Collections

        /// <summary>
        ///     Performs inventory file aggregation.
        /// </summary>
        public IEnumerable<SoftwareInventoryReportItems> GetFileInventoryReport(IEnumerable<Computer> computers)
        {
            var list = new List<SoftwareInventoryReportItems>();
            foreach (Computer computer in computers)
            {
                // Records with a blank or whitespace file name or product name are skipped.
                list.AddRange(from d in computer.ExeInventory
                    where !string.IsNullOrWhiteSpace(d.File.Name) &&
                          !string.IsNullOrWhiteSpace(d.ProductName)
                    select new SoftwareInventoryReportItems
                    {
                        PC_Name = computer.Name,
                        Length = d.File.Length.ToString(),
                        Hash = d.File.Sha256Hash,
                        Exe_Name = d.File.Name,
                        Product_Name = d.ProductName,
                        File_Path = d.File.Path,
                        Version = d.ProductVersion,
                        INSTALL_LOCATION = d.InstallPath
                    });
            }
            // The stable sort on computer Name keeps each computer's stored inventory order.
            return list.OrderBy(o => o.PC_Name);
        }

        /// <summary>
        ///     Performs system folder aggregation.
        /// </summary>
        public IEnumerable<SystemFolderInventoryReportItems> GetSystemFolderInventoryReport(IEnumerable<Computer> computers)
        {
            var list = new List<SystemFolderInventoryReportItems>();
            foreach (Computer computer in computers)
            {
                // Paths matching the Profiles regex are dropped. First_Installed is the file's
                // modified date, and Seen_Active is the record's last successful scan.
                list.AddRange(from d in computer.FolderInventory
                              where !Regexs.Profiles.IsMatch(d.File.Path)
                              select new SystemFolderInventoryReportItems
                              {
                                  PC_Name = computer.Name,
                                  File_Name = d.File.Name,
                                  First_Installed = d.File.ModifiedDate.ToXmlDateTimeString(),
                                  Seen_Active = d.LastSuccessfulScan.ToXmlDateTimeString(),
                                  File_Path = d.File.Path
                              });
            }
            return list.OrderBy(o => o.PC_Name);
        }

        /// <summary>
        ///     Performs hardware aggregation.
        /// </summary>
        public IEnumerable<HardwareReportItem> GetHardwareReport(IEnumerable<Computer> computers)
        {
            // Keeps computers with hardware data, with no service pack column and no sorting. The
            // query is lazy.
            return (from computer in computers
                where computer.Hardware.Exists
                select new HardwareReportItem
                {
                    PC_Name = computer.DiscoveryName,
                    Manufacturer = computer.Hardware.Manufacturer,
                    Model = computer.Hardware.Model,
                    OS_Name = computer.Hardware.OsName,
                    OS_Version = computer.Hardware.OsVersion,
                    Architecture = computer.Hardware.OsArchitecture.ToString(),
                    Last_Boot_Up_Time = computer.Hardware.LastBootUpTime.ToXmlDateTimeString(),
                    Last_Logged_on_User = computer.Hardware.LastLoggedOnUser,
                    Collected_Date = computer.LastSuccessfulScan.ToXmlDateTimeString(),
                    Agent_Version = computer.AgentVersion,
                    Node_ID = computer.NodeId
                });
        }

        /// <summary>
        ///     Performs installed product aggregation.
        /// </summary>
        public IEnumerable<SoftwareInstallationReportItem> GetInstalledProductReport(IEnumerable<Computer> computers)
        {
            var list = new List<SoftwareInstallationReportItem>();
            foreach (Computer c in computers)
            {
                // Duplicates are removed as the comparer decides, but only within one computer.
                // Identical rows from different computers all remain.
                list.AddRange((from d in c.SoftwareInstalls.OrderBy(o => o.Publisher).ThenBy(o => o.Product) 
                    select new SoftwareInstallationReportItem
                    {
                        PC_Name = c.Name,
                        Source = d.Source.EnumToDescription(),
                        Domain = c.Hardware.Domain,
                        Publisher = d.Publisher,
                        Product = d.Product 
                    })
                    .Distinct(new SoftwareInstallationReportItemDistinctProductComparer()));
            }
            return list;
        }
#endregion
    }
}
