/*
 * Declares the row shapes for the scanner's other spreadsheet reports: antivirus, hardware
 * summary, MSI comparisons, software installs, usage, logs, inventory, collected files, publishers
 * and ADLM entries. They are flat property bags, mostly all-string, so callers store values as
 * already formatted text. The only logic is SoftwareInstallationReportItemDistinctProductComparer,
 * which lets Distinct or a set keep a single install row per computer, publisher and product
 * whatever the version. No type here checks or links its properties; whoever fills them is
 * responsible for keeping them consistent.
 */
using System;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Antivirus status for one computer. Even flags such as Is_Enabled and Is_Activated are
    /// strings, so they hold whatever text the caller stored rather than true or false.
    /// </summary>
    public class AntiVirus_Report_Stats_Item
    {
        public string PC_Name { get; set; }
        public string Scan_Date { get; set; }
        public string Product_Name { get; set; }
        public string Agent_State { get; set; }
        public string Last_Alert_Date_Time { get; set; }
        public string Last_Alert_Reference { get; set; }
        public string AV_Definition_Date { get; set; }
        public string AV_Definition_Version { get; set; }
        public string Source_Name { get; set; }
        public string Source_Version { get; set; }
        public string Product_Expiration_Time { get; set; }
        public string Is_Enabled { get; set; }
        public string Is_Activated { get; set; }
    }

    /// <summary>
    /// Summary hardware row. Unlike HardwareReportItem, every value here is text, including RAM and
    /// the Is_ flags.
    /// </summary>
    public class HardwareSummaryReportItem
    {
        public string PC_Name { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Domain { get; set; }
        public string OS_Name { get; set; }
        public string OS_Version { get; set; }
        public string OS_Architecture { get; set; }
        public string Service_Pack { get; set; }
        public string Serial_Number { get; set; }
        public string Product_Key { get; set; }
        public string BIOS { get; set; }
        public string RAM { get; set; }
        public string CPU { get; set; }
        public string Last_Boot_UpTime { get; set; }
        public string Logged_On_User { get; set; }
        public string Is_Guest { get; set; }
        public string Is_Server { get; set; }
        public string Is_Virtual { get; set; }
        public string Is_Executable_Only { get; set; }
        public string Collected_Date { get; set; }
        public string Data_Store_Version { get; set; }
        public string Agent_Version { get; set; }
        public string Node_ID { get; set; }
    }

    /// <summary>
    /// Holds two file records side by side in one row. The Basic_ fields describe one record and
    /// the Analytic_ fields mirror them name for name for the other. Unlike MSIReport_Items,
    /// neither side has a Version field.
    /// </summary>
    public class MSIDifferences_Report_Items
    {
        public string Basic_PC_Name { get; set; }
        public string Basic_Discovery_Name { get; set; }
        public string Basic_Product_Name { get; set; }
        public string Basic_Tool { get; set; }
        public string Basic_Domain { get; set; }
        public string Basic_File_Path { get; set; }
        public string Basic_File_Name { get; set; }
        public string Basic_Length { get; set; }
        public string Basic_Hash { get; set; }
        public string Basic_Modified_Date { get; set; }
        public string Basic_Modified_By { get; set; }
        public string Basic_Is_Folder { get; set; }
        public string Analytic_PC_Name { get; set; }
        public string Analytic_Discovery_Name { get; set; }
        public string Analytic_Product_Name { get; set; }
        public string Analytic_Tool { get; set; }
        public string Analytic_Domain { get; set; }
        public string Analytic_File_Path { get; set; }
        public string Analytic_File_Name { get; set; }
        public string Analytic_Length { get; set; }
        public string Analytic_Hash { get; set; }
        public string Analytic_Modified_Date { get; set; }
        public string Analytic_Modified_By { get; set; }
        public string Analytic_Is_Folder { get; set; }
    }

    /// <summary>
    /// Carries only the Basic_ half, adding Basic_Version between file name and length.
    /// </summary>
    public class MSIReport_Items
    {
        public string Basic_PC_Name { get; set; }
        public string Basic_Discovery_Name { get; set; }
        public string Basic_Product_Name { get; set; }
        public string Basic_Tool { get; set; }
        public string Basic_Domain { get; set; }
        public string Basic_File_Path { get; set; }
        public string Basic_File_Name { get; set; }
        public string Basic_Version { get; set; }
        public string Basic_Length { get; set; }
        public string Basic_Hash { get; set; }
        public string Basic_Modified_Date { get; set; }
        public string Basic_Modified_By { get; set; }
        public string Basic_Is_Folder { get; set; }
    }

    public class MSIStats_Report_Item
    {
        public string PC_Name { get; set; }
        public string Scan_Date { get; set; }
        public string Product_Name { get; set; }
        public string Version { get; set; }
        public string Found_X64 { get; set; }
        public string Installed_Date { get; set; }
        public string EXE_Name { get; set; }
        public string EXE_Version { get; set; }
        public string EXE_Hash { get; set; }
        public string EXE_ModifiedDate { get; set; }
        public string EXE_ModifiedBy { get; set; }
    }

    /// <summary>
    /// Total_Miss_Ratio and Path_MD5 are plain strings that nothing here computes, so their format
    /// is whatever the producer writes.
    /// </summary>
    public class MSIVulnerability_Report_Items
    {
        public string Basic_Product_Name { get; set; }
        public string Basic_File_Path { get; set; }
        public string Basic_File_Name { get; set; }
        public string Is_Publisher_Adobe { get; set; }
        public string Total_Miss_Ratio { get; set; }
        public string Path_MD5 { get; set; }
    }

    /// <summary>
    /// Product file row with no computer name. The install variant below drops the file hash and
    /// size details and adds install and acquisition dates.
    /// </summary>
    public class Generalized_HardwareProduct_Report_Items
    {
        public string Product_Name { get; set; }
        public string File_Path { get; set; }
        public string File_Name { get; set; }
        public string Version { get; set; }
        public string Length { get; set; }
        public string Hash { get; set; }
        public string Modified_Date { get; set; }
        public string Modified_By { get; set; }
    }

    public class Generalized_HardwareProduct_Install_Report_Items
    {
        public string Product_Name { get; set; }
        public string File_Path { get; set; }
        public string Product_Version { get; set; }
        public string Install_Date { get; set; }
        public string Agent_Version { get; set; }
        public string Acquired_Date { get; set; }
    }

    public class MSIGeneralizedHardwareProduct_Report_Items
    {
        public string PC_Name { get; set; }
        public string Acquired_Date { get; set; }
        public string Vendor { get; set; }
        public string Product_Name { get; set; }
        public string Version { get; set; }
        public string Serial_Number { get; set; }
        public string SKU_Number { get; set; }
    }

    /// <summary>
    /// One install row per computer and product. Exists, Is_Heuristic and Is_Vendor_Application are
    /// strings, not bools.
    /// </summary>
    public class SoftwareInstallationReportItem
    {
        public string PC_Name { get; set; }
        public string Source { get; set; }
        public string Domain { get; set; }
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Language { get; set; }
        public string Architecture { get; set; }
        public string Installation_Location { get; set; }
        public string Installation_Date { get; set; }
        public string Uninstall_Key { get; set; }
        public string Registry_Path { get; set; }
        public string Registry_Value { get; set; }
        public string Scan_Date { get; set; }
        public string Exists { get; set; }
        public string Is_Heuristic { get; set; }
        public string Is_Vendor_Application { get; set; }
    }

    /// <summary>
    /// Treats two install rows as the same product when PC_Name, Publisher and Product match
    /// ignoring case; Version, dates and paths are not compared. For example, PC1/PubA/App at
    /// version 1.0 and pc1/puba/APP at 2.0 are equal, so Distinct with this comparer keeps only the
    /// first one it meets.
    /// </summary>
    public class SoftwareInstallationReportItemDistinctProductComparer : IEqualityComparer<SoftwareInstallationReportItem>
    {
        /// <summary>
        /// Uses the static string.Equals, so a null field equals another null field and differs
        /// from any non-null value without throwing. x and y themselves must be non-null, because
        /// their properties are read directly.
        /// </summary>
        public bool Equals(SoftwareInstallationReportItem x, SoftwareInstallationReportItem y)
            => string.Equals(x.PC_Name, y.PC_Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(x.Publisher, y.Publisher, StringComparison.InvariantCultureIgnoreCase) && string.Equals(x.Product, y.Product, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Hashes the same three fields that Equals compares, through ClassHelper.QuickHashCode;
        /// obj must be non-null.
        /// </summary>
        public int GetHashCode(SoftwareInstallationReportItem obj) => ClassHelper.QuickHashCode(obj.PC_Name, obj.Publisher, obj.Product);
    }

    public class SoftwareUsageReportItem
    {
        public string PC_Name { get; set; }
        public string File_Name { get; set; }
        public string Last_Modified_Date { get; set; }
        /// <summary>
        /// The only bool in this row; the other fields are text.
        /// </summary>
        public bool Is_Open { get; set; }
    }

    public class SpecialSoftwareReportItem
    {
        public string Computer_Name { get; set; }
        public string Discovery_Name { get; set; }
        public string Product_Name { get; set; }
        public string File_Path { get; set; }
        public string File_Name { get; set; }
        public string Version { get; set; }
        public string Length { get; set; }
        public string Hash { get; set; }
        public string Modified_Date { get; set; }
        public string Modified_By { get; set; }
    }

    public class SoftwareLogReportItems
    {
        public string PC_Name { get; set; }
        public string Date { get; set; }
        public string Publisher { get; set; }
        public string Product_Name { get; set; }
        public string Product_Version { get; set; }
        public string Length { get; set; }
        public string Hash { get; set; }
        public string Modified_Date { get; set; }
        public string Modified_By { get; set; }
    }

    public class SoftwareInventoryReportItems
    {
        public string PC_Name { get; set; }
        public string Length { get; set; }
        public string Hash { get; set; }
        public string Exe_Name { get; set; }
        public string Product_Name { get; set; }
        public string File_Path { get; set; }
        public string Version { get; set; }
        public string INSTALL_LOCATION { get; set; }
    }

    public class SystemFolderInventoryReportItems
    {
        public string PC_Name { get; set; }
        public string File_Name { get; set; }
        public string First_Installed { get; set; }
        public string Seen_Active { get; set; }
        public string File_Path { get; set; }
    }

    /// <summary>
    /// Size is a long, so sizes above int's 2,147,483,647 bytes fit. The three dates are nullable,
    /// so a missing timestamp stays null rather than taking a default date.
    /// </summary>
    public class FilesCollectedItem
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Workgroup { get; set; }
        public string ScanEnd { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; }
        public long Size { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? LastWriteDate { get; set; }
        public string Publisher { get; set; }
        public DateTime? Accessed { get; set; }
    }

    /// <summary>
    /// Files and NumberOfFiles are set separately. Nothing here keeps the count equal to
    /// Files.Count, and Files is null until something assigns it.
    /// </summary>
    public class PublishersFoundItem
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Workgroup { get; set; }
        public string ScanEnd { get; set; }
        public string Description { get; set; }
        public List<string> Files { get; set; }
        public string Publisher { get; set; }
        public string PublishingInformation { get; set; }
        public int NumberOfFiles { get; set; }
    }

    public class AdlmEntryItem
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Serial { get; set; }
        public string Description { get; set; }
        public string SharedOrPortable { get; set; }
        public string QueryDate { get; set; }
    }

    /// <summary>
    /// FileExists is a real bool, while ActionDate and QueryDate stay as preformatted strings.
    /// </summary>
    public class SoftwareUsageItem
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Action { get; set; }
        public string Version { get; set; }
        public string ActionDate { get; set; }
        public bool FileExists { get; set; }
        public string FilePath { get; set; }
        public string QueryDate { get; set; }
    }
}
