/*
 * Plain data holders for Autodesk findings on a scanned computer: applications with their license
 * details, service reports, products with update times, and plug-ins. Computer keeps one list of
 * each type. Every type carries its own AutodeskInfo, created when the object is built, so
 * AutodeskProducts can be set without a null check. Dates are mixed: some are nullable DateTime
 * values, where null means not recorded. Others, such as expiration and creation dates, stay as
 * the strings that were read.
 */
using System;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// The Autodesk products an Autodesk row refers to.
    /// </summary>
    public class AutodeskInfo
    {
        /// <summary>
        /// Comma separated product names.
        /// </summary>
        public string AutodeskProducts { get; set; }
    }

    /// <summary>
    /// An Autodesk application and its license.
    /// </summary>
    public class AutodeskApplication
    {
        /// <summary>
        /// Created per instance, so two applications share one AutodeskInfo only when a caller
        /// assigns the same object to both.
        /// </summary>
        public AutodeskInfo AutodeskInfo { get; set; } = new AutodeskInfo();

        public string LicenseReasonCode { get; set; }

        public string LicenseReasonCodeDescription { get; set; }

        /// <summary>
        /// Null when no borrow lapse date was recorded.
        /// </summary>
        public DateTime? LicenseBorrowLapsedDate { get; set; }

        /// <summary>
        /// Kept as text, not parsed, unlike the borrow and last-read dates beside it.
        /// </summary>
        public string LicenseExpirationDate { get; set; }

        public string LicenseIssuedTo { get; set; }

        public DateTime? LicenseLastReadModTime { get; set; }

        public string LicenseProductKey { get; set; }

        public string LicenseSerialNumber { get; set; }

        public string LogFile { get; set; }

        public string UserName { get; set; }

        public string LicensePath { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// An Autodesk service report.
    /// </summary>
    public class AutodeskServiceReport
    {
        /// <summary>
        /// Each service report gets its own AutodeskInfo at construction.
        /// </summary>
        public AutodeskInfo AutodeskInfo { get; set; } = new AutodeskInfo();

        public string SerialNumber { get; set; }

        public string ServiceReportType { get; set; }

        public string ClaimRetailSoldToAccount { get; set; }

        public string CreationDate { get; set; }

        public string LogFile { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// An Autodesk product and its updates.
    /// </summary>
    public class AutodeskProduct
    {
        public AutodeskInfo AutodeskInfo { get; set; } = new AutodeskInfo();

        public string AdpUpdate { get; set; }

        public string AdpUpdateVersion { get; set; }

        /// <summary>
        /// Both install and update times are nullable; null means the time was not found.
        /// </summary>
        public DateTime? LastInstallTime { get; set; }

        public DateTime? LastUpdateTime { get; set; }

        public string ProductLine { get; set; }

        public string UserName { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// An Autodesk plug-in.
    /// </summary>
    public class AutodeskPlugin
    {
        public AutodeskInfo AutodeskInfo { get; set; } = new AutodeskInfo();

        public string Product { get; set; }

        public string Version { get; set; }

        public string Revision { get; set; }

        public string ProductVersion { get; set; }

        public string VersionBuild { get; set; }

        /// <summary>
        /// CreationDate and LastUpdated stay as strings, unlike the DateTime fields on
        /// AutodeskProduct.
        /// </summary>
        public string CreationDate { get; set; }

        public string LogFile { get; set; }

        public string LastUpdated { get; set; }
    }
}
