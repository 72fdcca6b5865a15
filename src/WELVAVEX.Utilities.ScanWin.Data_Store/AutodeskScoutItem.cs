/*
 * Defines the row and summary shapes the scan reports use. AutodeskScoutItem is a wide, mostly
 * string record: each row is filled from one data source and leaves every other property null.
 * SummaryItem holds asset counts and the first and last scan times. The two Kvp items are
 * key/value rows whose equality ignores case, so duplicates collapse in Distinct, HashSet or
 * Dictionary. Each AutodeskScoutItem and SummaryItem property carries a Description attribute. On
 * AutodeskScoutItem it repeats the property name; on SummaryItem it is a spaced label. None of
 * these types does any work beyond equality and hashing, so all population happens in the report
 * code that creates them.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Concurrent;
using WELVAVEX.Common.Xml.Writers;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// One row of the Autodesk products sheet. Report_AutodeskScoutReport makes one row per source
    /// record. It sets Source to a fixed label (Install Data, Product Cat, Service Report, Product
    /// Data, Subscription Data, Network License Server, Plugin, ADLM Data or Last Used) and fills
    /// only the properties that source supplies, so most cells in a row stay null.
    /// Autodesk_Product_Code holds each comma-separated code with " -" after it, e.g. "A,B" becomes
    /// "A -,B -". Dates are strings already formatted by ToXmlDateTimeString, and Scan_Successful
    /// is the only value that is not a string. That report never sets Machine_Location, Region or
    /// Notes, the 22nd to 24th declared properties. It unlocks sheet columns 22 to 24 (V to X),
    /// which line up with those three if columns follow declaration order.
    /// </summary>
    public class AutodeskScoutItem
    {
        /// <summary> //PC_Name
        /// </summary>
        [System.ComponentModel.Description("PC_Name")]
        public string PC_Name { get; set; }

        /// <summary> //Autodesk_Products
        /// </summary>
        [System.ComponentModel.Description("Autodesk_Products")]
        public string Autodesk_Products { get; set; }

        /// <summary> //Version
        /// </summary>
        [System.ComponentModel.Description("Version")]
        public string Version { get; set; }

        /// <summary> //Serial_Number
        /// </summary>
        [System.ComponentModel.Description("Serial_Number")]
        public string Serial_Number { get; set; }

        /// <summary> //Installation_Type
        /// </summary>
        [System.ComponentModel.Description("Installation_Type")]
        public string Installation_Type { get; set; }

        /// <summary> //Installation_Location
        /// </summary>
        [System.ComponentModel.Description("Installation_Location")]
        public string Installation_Location { get; set; }

        /// <summary>   //Query_Status
        /// </summary>
        [System.ComponentModel.Description("Query_Status")]
        public string Query_Status { get; set; }

        /// <summary>   //Query_Date
        /// </summary>
        [System.ComponentModel.Description("Query_Date")]
        public string Query_Date { get; set; }

        /// <summary>   //ADSKFLEX_License_File
        /// </summary>
        [System.ComponentModel.Description("ADSKFLEX_License_File")]
        public string ADSKFLEX_License_File { get; set; }

        /// <summary> //Action_Date
        /// </summary>
        [System.ComponentModel.Description("Action_Date")]
        public string Action_Date { get; set; }

        /// <summary> //Action
        /// </summary>
        [System.ComponentModel.Description("Action")]
        public string Action { get; set; }

        /// <summary> //User
        /// </summary>
        [System.ComponentModel.Description("User")]
        public string User { get; set; }

        /// <summary>   //Installation_Date
        /// </summary>
        [System.ComponentModel.Description("Installation_Date")]
        public string Installation_Date { get; set; }

        /// <summary>   //Windows_Installation_Date
        /// </summary>
        [System.ComponentModel.Description("Windows_Installation_Date")]
        public string Windows_Installation_Date { get; set; }

        /// <summary>   //Scan_Successful
        /// </summary>
        [System.ComponentModel.Description("Scan_Successful")]
        public bool? Scan_Successful { get; set; }

        /// <summary> //Domain
        /// </summary>
        [System.ComponentModel.Description("Domain")]
        public string Domain { get; set; }

        /// <summary> //Source
        /// </summary>
        [System.ComponentModel.Description("Source")]
        public string Source { get; set; }

        /// <summary>   //SideCar_ID
        /// </summary>
        [System.ComponentModel.Description("SideCar_ID")]
        public string SideCar_ID { get; set; }

        /// <summary>   //ADLM_Data
        /// </summary>
        [System.ComponentModel.Description("ADLM_Data")]
        public string ADLM_Data { get; set; }

        /// <summary>   //Oxygen_User_Name
        /// </summary>
        [System.ComponentModel.Description("Oxygen_User_Name")]
        public string Oxygen_User_Name { get; set; }

        /// <summary>   //Oxygen_User_ID
        /// </summary>
        [System.ComponentModel.Description("Oxygen_User_ID")]
        public string Oxygen_User_ID { get; set; }

        /// <summary>   //Machine_Location
        /// </summary>
        [System.ComponentModel.Description("Machine_Location")]
        public string Machine_Location { get; set; }

        /// <summary>   //Region
        /// </summary>
        [System.ComponentModel.Description("Region")]
        public string Region { get; set; }

        /// <summary>   //Notes
        /// </summary>
        [System.ComponentModel.Description("Notes")]
        public string Notes { get; set; }

        /// <summary>   //PC_Type
        /// </summary>
        [System.ComponentModel.Description("PC_Type")]
        public string PC_Type { get; set; }

        /// <summary>   //VM_Type
        /// </summary>
        [System.ComponentModel.Description("VM_Type")]
        public string VM_Type { get; set; }

        /// <summary>   //Product_Code
        /// </summary>
        [System.ComponentModel.Description("Product_Code")]
        public string Product_Code { get; set; }

        /// <summary>   //Bundle_Code
        /// </summary>
        [System.ComponentModel.Description("Bundle_Code")]
        public string Bundle_Code { get; set; }

        /// <summary>   //Autodesk_Product_Code
        /// </summary>
        [System.ComponentModel.Description("Autodesk_Product_Code")]
        public string Autodesk_Product_Code { get; set; }

        /// <summary>   //License_Path
        /// </summary>
        [System.ComponentModel.Description("License_Path")]
        public string License_Path { get; set; }

        /// <summary>   //License_Server
        /// </summary>
        [System.ComponentModel.Description("License_Server")]
        public string License_Server { get; set; }

        /// <summary>   //License_Type
        /// </summary>
        [System.ComponentModel.Description("License_Type")]
        public string License_Type { get; set; }

        /// <summary>   //Product_Version
        /// </summary>
        [System.ComponentModel.Description("Product_Version")]
        public string Product_Version { get; set; }

        /// <summary>   //License_Expiration_Date
        /// </summary>
        [System.ComponentModel.Description("License_Expiration_Date")]
        public string License_Expiration_Date { get; set; }

        /// <summary>   //Log_File
        /// </summary>
        [System.ComponentModel.Description("Log_File")]
        public string Log_File { get; set; }

        /// <summary>   //Service_Report_Serial
        /// </summary>
        [System.ComponentModel.Description("Service_Report_Serial")]
        public string Service_Report_Serial { get; set; }

        /// <summary>   //Service_Report_Type
        /// </summary>
        [System.ComponentModel.Description("Service_Report_Type")]
        public string Service_Report_Type { get; set; }

        /// <summary>   //Sold_To_Sub_Account_License
        /// </summary>
        [System.ComponentModel.Description("Sold_To_Sub_Account_License")]
        public string Sold_To_Sub_Account_License { get; set; }

        /// <summary>   //License_Date
        /// </summary>
        [System.ComponentModel.Description("License_Date")]
        public string License_Date { get; set; }

        /// <summary>   //Updates_Installed
        /// </summary>
        [System.ComponentModel.Description("Updates_Installed")]
        public string Updates_Installed { get; set; }

        /// <summary>   //Product_Name
        /// </summary>
        [System.ComponentModel.Description("Product_Name")]
        public string Product_Name { get; set; }

        /// <summary>   //Last_Updated
        /// </summary>
        [System.ComponentModel.Description("Last_Updated")]
        public string Last_Updated { get; set; }

        /// <summary>   //WMI_Serial_Product_Name
        /// </summary>
        [System.ComponentModel.Description("WMI_Serial_Product_Name")]
        public string WMI_Serial_Product_Name { get; set; }

        /// <summary>   //WMI_Serials
        /// </summary>
        [System.ComponentModel.Description("WMI_Serials")]
        public string WMI_Serials { get; set; }

        /// <summary>   //WMI_Serial_Version
        /// </summary>
        [System.ComponentModel.Description("WMI_Serial_Version")]
        public string WMI_Serial_Version { get; set; }

        /// <summary>   //NL_Type
        /// </summary>
        [System.ComponentModel.Description("NL_Type")]
        public string NL_Type { get; set; }

        /// <summary>   //File_Type
        /// </summary>
        [System.ComponentModel.Description("File_Type")]
        public string File_Type { get; set; }

        /// <summary>   //File_Path
        /// </summary>
        [System.ComponentModel.Description("File_Path")]
        public string File_Path { get; set; }

        /// <summary>   //File_Name
        /// </summary>
        [System.ComponentModel.Description("File_Name")]
        public string File_Name { get; set; }

        /// <summary>   //File_Size
        /// </summary>
        [System.ComponentModel.Description("File_Size")]
        public string File_Size { get; set; }

        /// <summary>   //File_Created_Date
        /// </summary>
        [System.ComponentModel.Description("File_Created_Date")]
        public string File_Created_Date { get; set; }

        /// <summary>   //File_Modified_Date
        /// </summary>
        [System.ComponentModel.Description("File_Modified_Date")]
        public string File_Modified_Date { get; set; }

        /// <summary>   //NL_Product
        /// </summary>
        [System.ComponentModel.Description("NL_Product")]
        public string NL_Product { get; set; }

        /// <summary>   //NL_Version
        /// </summary>
        [System.ComponentModel.Description("NL_Version")]
        public string NL_Version { get; set; }

        /// <summary>   //Serial_Search
        /// </summary>
        [System.ComponentModel.Description("Serial_Search")]
        public string Serial_Search { get; set; }
    }

    /// <summary>
    /// Totals for a scan summary. The counts are plain ints with no checks between them, and this
    /// type does nothing to keep, for example, discovered and inventoried counts consistent.
    /// </summary>
    public class SummaryItem
    {
        /// <summary>
        /// These Description values are spaced labels, unlike the underscore names on
        /// AutodeskScoutItem.
        /// </summary>
        [System.ComponentModel.Description("Assets Discovered")]
        public int AssetsDiscovered { get; set; }
        [System.ComponentModel.Description("Assets Inventoried")]
        public int AssetsInventoried { get; set; }
        [System.ComponentModel.Description("Assets Not Inventoried")]
        public int AssetsNotInventoried { get; set; }
        [System.ComponentModel.Description("Assets Inventoried With Errors")]
        public int AssetsInventoriedWithErrors { get; set; }
        [System.ComponentModel.Description("Assets With Installs")]
        public int AssetsWithInstalls { get; set; }
        [System.ComponentModel.Description("Asset With Uninstalls")]
        public int AssetWithUninstalls { get; set; }
        [System.ComponentModel.Description("Assets With Borrowed License")]
        public int AssetsWithBorrowedLicense { get; set; }
        /// <summary>
        /// Counts license servers rather than assets, unlike the counts around it.
        /// </summary>
        [System.ComponentModel.Description("License Servers Borrowed Count")]
        public int LicenseServersBorrowedCount { get; set; }
        [System.ComponentModel.Description("Teamcenter Consumer Violations Count")]
        public int TeamcenterConsumerViolationsCount { get; set; }
        /// <summary>
        /// The only flag among the totals; as a plain bool it has no unknown state and defaults to
        /// false.
        /// </summary>
        [System.ComponentModel.Description("Teamcenter Reports Collected")]
        public bool TeamcenterReportsCollected { get; set; }
        /// <summary>
        /// FirstScan and LastScan are non-nullable, so an instance where they were never set holds
        /// DateTime.MinValue for both.
        /// </summary>
        [System.ComponentModel.Description("First Scan")]
        public DateTime FirstScan { get; set; }
        [System.ComponentModel.Description("Last Scan")]
        public DateTime LastScan { get; set; }
    }

    /// <summary>
    /// Key/value row whose equality ignores case on both parts, so ("Os", "win") equals ("OS",
    /// "WIN"). Because it implements IEquatable&lt;T&gt;,
    /// EqualityComparer&lt;KvpReportItem&gt;.Default uses this Equals together with the GetHashCode
    /// override. object.Equals(object) is not overridden, so a call through an object reference
    /// still compares references.
    /// </summary>
    public class KvpReportItem : IEquatable<KvpReportItem>
    {
        /// <summary>
        /// Must be non-null on any instance whose Equals is called, since Equals calls Key.Equals
        /// directly.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Compared the same way as Key; a null Value on the calling instance makes Equals throw.
        /// </summary>
        public string Value { get; set; }

        #region Equality Comparers

        /// <summary>
        /// Both Key and Value must match under InvariantCultureIgnoreCase. other must be non-null,
        /// because its members are read without a check. A null other.Key or other.Value gives
        /// false, since the instance string.Equals with a comparison returns false for a null
        /// argument.
        /// </summary>
        public bool Equals(KvpReportItem other)
            => Key.Equals(other.Key, StringComparison.InvariantCultureIgnoreCase) && Value.Equals(other.Value, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Builds the hash from Key and Value through ClassHelper.QuickHashCode, so the same pair
        /// that Equals compares also feeds the hash.
        /// </summary>
        public override int GetHashCode() => ClassHelper.QuickHashCode(Key, Value);

        #endregion
    }

    /// <summary>
    /// Same pattern as KvpReportItem with the computer name as a third part. The same key/value
    /// seen on two computers stays two items, while differences only in letter case in any part do
    /// not split them.
    /// </summary>
    public class ComputerKvpReportItem : IEquatable<ComputerKvpReportItem>
    {
        /// <summary>
        /// Compared case-insensitively along with Key and Value; all three must be non-null on the
        /// instance whose Equals is called.
        /// </summary>
        public string Computer { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        #region Equality Comparers

        /// <summary>
        /// Stops at the first mismatch: Computer is checked first, then Key, then Value.
        /// </summary>
        public bool Equals(ComputerKvpReportItem other) => Computer.Equals(other.Computer, StringComparison.InvariantCultureIgnoreCase) && Key.Equals(other.Key, StringComparison.InvariantCultureIgnoreCase) && Value.Equals(other.Value, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Hashes all three parts in the same order that Equals compares them.
        /// </summary>
        public override int GetHashCode() => ClassHelper.QuickHashCode(Computer, Key, Value);

        #endregion
    }
}
