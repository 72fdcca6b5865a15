/*
 * Builds a multi-sheet Excel workbook named after the base file name from a list of scanned
 * computers, adding one sheet for each view of the inventory data. Each view is a deferred LINQ
 * query over the computers, their files, decoded file contents, installs, logs and license server
 * entries. A query runs only when its list is materialised in the matching sheet-creation call.
 * That call order fixes both the order of the tabs in the workbook and when a data error surfaces.
 * Any exception, whether it comes from building a query or from writing the sheets, is caught and
 * logged, and the report is then not saved.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes the workbook and returns nothing, so callers learn of a failure only through the
        /// error log entry written in the catch block.
        /// </summary>
        private void Report_Siemens(string baseFileName, List<Computer> _computers)
        {
            // The try covers the whole method, so a null string field such as a decoded content
            // type, publisher or file name makes its Equals or StartsWith call throw. That
            // exception ends the report inside this block.
            try
            {
                // Siemens
                var fileName = $"{baseFileName}-Report-Summary.xlsx";
                // Logged at Trace level before any query runs, so the entry appears even when the
                // save later fails.
                _logger.LogMessage(level: MessageLevel.Trace, logTo: LogTo.NotSet, source: "WMI_Inventory", message: $"Saving Report: {fileName}");

                // Teamcenter Consumer Violations Count
                var teamcenterConsumerViolationsCount = _computers
                    .Where(w => w.HasFiles)
                    .SelectMany(c => c.Files
                        .Where(w => w.DecodedContents.Any())
                        .SelectMany(f => f.DecodedContents
                            .Where(w => w.DecodedContentType.Equals("SiemensTeamcenter", StringComparison.InvariantCultureIgnoreCase) && w.Type.Equals("ConsumerViolation", StringComparison.InvariantCultureIgnoreCase))))
                    .Count();

                // True as soon as any one file matches both the publisher and the case-insensitive
                // "TC_" name prefix, so the summary records whether such reports exist, not how
                // many.
                var teamcenterReportsCollected = _computers
                    .Where(w => w.HasFiles)
                    .SelectMany(c => c.Files
                        .Where(w => w.Publisher.Equals("Siemens", StringComparison.InvariantCultureIgnoreCase) && w.FileName.StartsWith("TC_", StringComparison.InvariantCultureIgnoreCase)))
                    .Any();

                // A single-element list, because sheet creation takes a list and the Summary sheet
                // holds one row of totals.
                List<SummaryItem> summaryItems = new List<SummaryItem>
                {
                    new SummaryItem
                    {
                        // Inventoried plus not inventoried always equals discovered, since both
                        // split on HasSuccessfulScan; for example 10 computers with 7 successful
                        // scans give 7 and 3. The error, install and uninstall counts are subsets
                        // of the inventoried set. If ScanStart is a non-nullable value type, Min
                        // and Max on an empty list throw, and that exception lands in the catch
                        // block.
                        AssetsDiscovered = _computers.Count(),
                        AssetsInventoried = _computers.Where(w => w.HasSuccessfulScan).Count(),
                        AssetsNotInventoried = _computers.Where(w => !w.HasSuccessfulScan).Count(),
                        AssetsInventoriedWithErrors = _computers.Where(w => w.HasSuccessfulScan && w.Errors.Any()).Count(),
                        AssetsWithInstalls = _computers.Where(w => w.HasSuccessfulScan && w.HasSoftwareInstall).Count(),
                        AssetWithUninstalls = _computers.Where(w => w.HasSuccessfulScan && w.HasSoftwareLogs).Count(),
                        AssetsWithBorrowedLicense = _computers.Where(w => w.HasSiemensClientLicenseBorrowing()).Count(),
                        LicenseServersBorrowedCount = _computers.CountSiemensServerLicenseBorrowed(),
                        TeamcenterConsumerViolationsCount = teamcenterConsumerViolationsCount,
                        TeamcenterReportsCollected = teamcenterReportsCollected,
                        FirstScan = _computers.Select(s => s.ScanStart).Min(),
                        LastScan = _computers.Select(s => s.ScanStart).Max()
                    }

                };

                // Summary 
                var scannedComputerInformation = _computers
                    .Where(w => w.HasSuccessfulScan)
                    .OrderBy(o => o.Name)
                    .Select(s => new
                    {
                        s.Name,
                        s.Hardware.Domain,
                        s.Hardware.OperatingSystem,
                        s.Hardware.IpAddress,
                        Type = s.Hardware.Class,
                        IsVirtual = s.Hardware.IsVirtualString,
                        UserLogin = s.Hardware.User,
                        MacAddress = string.Join(";", s.Hardware.NetworkAdapters.Where(w => !string.IsNullOrEmpty(w.MAC)).Select(n => n.MAC).Distinct().OrderBy(o => o)),
                        s.Hardware.LcidCode,
                        s.Hardware.TimeZone
                    });

                // Counts install entries per distinct Publisher/Product/Version triple. For
                // example, two computers listing A 1.0 and one listing B 2.0 give the rows A 1.0
                // with a count of 2 and B 2.0 with a count of 1. A computer that lists the same
                // triple twice adds 2, and the projected Name is dropped by the grouping.
                var numberOfInstallsOfSoftware = _computers
                    .Where(w => w.HasSuccessfulScan && w.HasSoftwareInstall)
                    .SelectMany(s => s.SoftwareInstalls
                    .OrderBy(o => o.Publisher).ThenBy(o => o.Product).ThenBy(o => o.Version)
                    .Select(i => new { Name = s.Name, i.Publisher, i.Product, i.Version }))
                    .GroupBy(g => new { g.Publisher, g.Product, g.Version })
                    .Select(s => new { s.Key.Publisher, s.Key.Product, s.Key.Version, InstallCount = s.Count() });

                // Unlike the device and product views, this one does not filter on
                // HasSuccessfulScan, so installs from every computer appear; the
                // HasRecentSuccessfulScan column lets the reader judge how fresh each row is.
                var softwareInstalls = _computers
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.SoftwareInstalls
                    .OrderBy(o => o.Publisher).ThenBy(o => o.Product)
                    .Select(s => new
                    {
                        Name = c.Name,
                        s.Publisher,
                        s.Product,
                        s.Version,
                        s.InstallDate,
                        s.InstallPath,
                        InventoryDate = c.Hardware.LastSeenDate,
                        LastScanDate = c.LastSuccessfulScan,
                        HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                    }));

                // License Server
                var licenseServers = _computers
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.FlexLmLicenseServers
                    .OrderByDescending(o => o.Process)
                    .SelectMany(l => l.LicenseFileServerEntries
                    .Select(s => new
                    {
                        Name = c.Name,
                        License_Server = l.Process,
                        l.VendorProcess,
                        LicenseFile = l.LicenseFile,
                        LogFile = l.LogFile,
                        License_Value = s.Value,
                        License_Value_Type = s.ValueType,
                        DateScanned = l.Started,
                    })));

                // Leaves out Features entries and the exact, case-sensitive values "ANY" and
                // "DEMO". It keys the remaining rows by the enum name of the value type to give
                // one list of configuration values across all servers.
                var keyValues = licenseServers
                    .Where(w => w.License_Value_Type != LicenseValueType.Features && !w.License_Value.Equals("ANY") && !w.License_Value.Equals("DEMO"))
                    .Select(s => new KvpReportItem { Key = s.License_Value_Type.ToString(), Value = s.License_Value })
                    .OrderBy(o => o.Key)
                    .ThenBy(o => o.Value)
                    .Distinct();

                // Client Config File
                var clientConfigFiles = _computers
                    .Where(w => w.HasFiles)
                    .SelectMany(c => c.Files
                    .Where(w => w.Description.Equals("Get Client Files", StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(f => f.DecodedContents.Select(d => new ComputerKvpReportItem()
                    {
                        Computer = c.Name,
                        Key = d.Description,
                        Value = d.Product
                    })));

                // Environment Variables
                var environmentVariables = _computers
                    .Where(w => w.HasEnvironmentVariables)
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.EnvironmentVariables.OrderBy(o => o.Value).Select(s => new
                    {
                        ComputerName = c.Name,
                        VariableName = s.Name,
                        s.Value
                    }));

                // Uninstall
                var uninstalls = _computers
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.SoftwareLogs
                    .OrderByDescending(o => o.Date).ThenBy(o => o.Publisher).ThenBy(o => o.Product)
                    .Select(s => new
                    {
                        Name = c.Name,
                        s.Date,
                        s.Action,
                        s.Publisher,
                        s.Product,
                        s.Version,
                        s.User,
                        InventoryDate = c.Hardware.LastSeenDate,
                        LastScanDate = c.LastSuccessfulScan,
                        HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                    }));

                // Software Last Used
                var softwareLastUsed = _computers
                    .Where(w => w.HasSoftwareLastUsed)
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.SoftwareLastUsed
                    .Where(w => w.FileExists)
                    .OrderBy(o => o.Publisher)
                    .ThenBy(o => o.Product)
                    .Select(s => new
                    {
                        Name = c.Name,
                        s.PrefetchFileName,
                        s.FilePath,
                        s.FileName,
                        s.LastUsed,
                        s.FileExists,
                        s.Publisher,
                        s.Product,
                        s.Version,
                        s.FileSize
                    }));

                // Registry Keys
                var registryKeys = _computers
                    .Where(w => w.HasRegistryKeys)
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.RegistryKeys.OrderBy(o => o.Publisher).ThenBy(o => o.Package).ThenBy(o => o.Name).Select(s => new
                    {
                        ComputerName = c.Name,
                        s.Name,
                        s.Value
                    }));


                // Composite IDs
                var compositeIds = _computers
                    .Where(w => w.HasFiles)
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.Files
                    .Where(w => w.DecodedContents.Any())
                    .SelectMany(f => f.DecodedContents
                    .Where(w => w.DecodedContentType == "SiemensGetCID").OrderBy(o => o.Serial)
                    .Select(s => new { ComputerName = c.Name, s.Serial, s.Type })));

                // Picks files whose name starts with "KK" in any case, one row per file, with
                // computers ordered by name and then files by name.
                var kkLicenseFiles = _computers
                    .Where(w => w.HasFiles)
                    .OrderBy(o => o.Name)
                    .SelectMany(c => c.Files
                    .Where(w => w.FileName.StartsWith("KK", StringComparison.InvariantCultureIgnoreCase))
                    .OrderBy(o => o.FileName)
                    .Select(s => new { ComputerName = c.Name, s.FileName, s.DateFound }));

                // TC consumer violations
                var teamcenterConsumerViolations = _computers
                    .Where(w => w.HasFiles)
                    .SelectMany(c => c.Files
                    .Where(w => w.DecodedContents.Any())
                    .SelectMany(f => f.DecodedContents
                    .Where(w => w.DecodedContentType.Equals("SiemensTeamcenter", StringComparison.InvariantCultureIgnoreCase) && w.Type.Equals("ConsumerViolation", StringComparison.InvariantCultureIgnoreCase))
                    .Select(d => new { ComputerName = c.Name, d.Product })));

                // DataStore Log
                var dataStoreLog = _datastore.DataStoreInstance.Log.OrderByDescending(o => o.TimeStamp);

                // Every query above is still unevaluated at this point; each ToList below runs it,
                // so a data exception first appears here, still inside the try.
                ExcelHelper excelHelper = new ExcelHelper(fileName, title: "ScanWin", subject: "Summary Report", category: "Summary Report");
                // Tabs appear in the order of these calls, starting with the one-row Summary
                // sheet.
                excelHelper.CreateSheet("Summary", "Summary", summaryItems);
                // Device Summary lists only successfully scanned computers, each with its distinct
                // non-empty MAC addresses sorted and joined by semicolons.
                excelHelper.CreateSheet("Device Summary", "Device Summary", scannedComputerInformation.ToList());
                // Each row of Product Summary holds one Publisher/Product/Version triple with its
                // install count.
                excelHelper.CreateSheet("Product Summary", "Product Summary", numberOfInstallsOfSoftware.ToList());
                excelHelper.CreateSheet("Software Installs", "Software Installs", softwareInstalls.ToList());
                // Each license file entry gives one row, so a server with no entries adds nothing
                // to this sheet.
                excelHelper.CreateSheet("License Servers", "License Servers", licenseServers.ToList());
                // Configuration Summary holds the filtered key/value pairs taken from the license
                // server rows.
                excelHelper.CreateSheet("Configuration Summary", "Configuration Summary", keyValues.ToList());
                // The rows come from decoded contents of files whose Description equals "Get
                // Client Files", with the content Description written as the key and Product as
                // the value.
                excelHelper.CreateSheet("Client Config File", "Client Config File", clientConfigFiles.ToList());
                // Variables are ordered by Value within each computer, not by variable name.
                excelHelper.CreateSheet("Environment Variables", "Environment Variables", environmentVariables.ToList());
                excelHelper.CreateSheet("Registry Keys", "Registry Keys", registryKeys.ToList());
                // Only entries with FileExists set are kept, so the FileExists column on this
                // sheet is always true.
                excelHelper.CreateSheet("Software Last Used", "Software Last Used", softwareLastUsed.ToList());
                // Within each computer the entries run newest first, then by publisher and
                // product.
                excelHelper.CreateSheet("Uninstalls", "Uninstalls", uninstalls.ToList());
                // Unlike the other content-type filters, this one uses ==, an exact case-sensitive
                // match on the decoded content type.
                excelHelper.CreateSheet("Composite IDs", "Composite IDs", compositeIds.ToList());
                // Holds the same rows that produced TeamcenterConsumerViolationsCount, so the
                // count on the Summary sheet equals this sheet's row count.
                excelHelper.CreateSheet("TC Consumer Violations", "Teacmcenter Consumer Violations", teamcenterConsumerViolations.ToList());
                excelHelper.CreateSheet("KK Files", "KK Files", kkLicenseFiles.ToList());
                // Data store log entries are listed newest first.
                excelHelper.CreateSheet("DataStore Log", "DataStore Log", dataStoreLog.ToList());
                // Runs only after every sheet is created, because an exception in any earlier call
                // skips it and leaves no saved file.
                excelHelper.Save();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its type or stack trace, and the
                // method returns normally after this.
                _logger.LogMessage(level: MessageLevel.Error, logTo: LogTo.NotSet, source: "WMI_Inventory", message: $"Error saving Siemens report: {ex.Message}");
            }
        }
    }
}
