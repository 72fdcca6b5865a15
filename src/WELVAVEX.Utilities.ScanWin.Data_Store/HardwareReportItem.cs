/*
 * Holds one computer's hardware and scan-status row as a plain property bag with no logic. Its
 * value-type properties are nullable, so a value the scan did not obtain stays null instead of
 * reading as zero or false.
 */
using System;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Some facts appear twice in different shapes, such as Is_Virtual and Is_Virtual_String,
    /// Computer_Name and PC_Name, or typed dates beside string dates such as Collected_Date.
    /// Nothing here keeps each pair in step.
    /// </summary>
    public class HardwareReportItem
    {
        public string Discovery_Name { get; set; }
        public string Computer_Name { get; set; }
        public string Domain { get; set; }
        public string Operating_System { get; set; }
        public string Service_Pack { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Class { get; set; }
        public Nullable<bool> Is_Virtual { get; set; }
        public string Is_Virtual_String { get; set; }
        public string IP_Address { get; set; }
        public string CPU_Name { get; set; }
        public Nullable<int> CPU_Count { get; set; }
        public Nullable<int> CPU_Cores { get; set; }
        public Nullable<int> Core_Threads { get; set; }
        public Nullable<int> CPU_Logical { get; set; }
        public Nullable<bool> Multi_Threading { get; set; }
        public Nullable<int> CPU_Speed { get; set; }
        public Nullable<DateTime> BIOS_Date { get; set; }
        public Nullable<DateTime> Windows_Install_Date { get; set; }
        public String Battery { get; set; }
        public Nullable<DateTime> Last_Seen_Date { get; set; }
        /// <summary>
        /// A long rather than an int because byte counts pass the int limit quickly: 16 GiB is
        /// 17,179,869,184 bytes, about eight times int.MaxValue (2,147,483,647).
        /// </summary>
        public Nullable<long> RAM_In_Bytes { get; set; }
        public string Serial_Number { get; set; }
        public string User { get; set; }
        public string Virtualisation_Type { get; set; }
        public Nullable<bool> HyperV_Enabled { get; set; }
        public Nullable<DateTime> Last_Contact_Date { get; set; }
        /// <summary>
        /// Numeric locale identifier. LCID_Code and LCID_Name sit beside it as separate strings and
        /// are not derived from it here.
        /// </summary>
        public Nullable<int> LCID { get; set; }
        public string LCID_Code { get; set; }
        public string LCID_Name { get; set; }
        public string Time_Zone { get; set; }
        public Nullable<DateTime> Last_Successful_Scan { get; set; }
        public Nullable<bool> Has_Recent_Successful_Scan { get; set; }
        public Nullable<bool> Error_Occurred { get; set; }
        public string Error_Message { get; set; }
        public Nullable<bool> MS_Shared_Computer_Licensing { get; set; }
        public string Parent_Host { get; set; }
        public Nullable<bool> Is_Enabled { get; set; }
        public string PC_Name { get; set; }
        public string Manufacturer { get; set; }
        public string OS_Name { get; set; }
        public string OS_Version { get; set; }
        public string Architecture { get; set; }
        public string Last_Boot_Up_Time { get; set; }
        public string Last_Logged_on_User { get; set; }
        public string Collected_Date { get; set; }
        public string Agent_Version { get; set; }
        public string Node_ID { get; set; }

    }
}
