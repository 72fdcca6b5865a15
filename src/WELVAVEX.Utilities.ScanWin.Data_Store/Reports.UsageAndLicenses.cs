/*
 * Turns the scanned Computer list into three outputs: executable usage records in two XML files, a
 * per-workstation anti-virus table, and a FlexNet Publisher license-server table. The tables are
 * written as .xlsx workbooks, or as CSV past a row threshold. Each method builds its rows with
 * deferred LINQ queries and names its file by appending a suffix to baseFileName. When nothing
 * qualifies it logs "No Data" instead of writing. Any exception is caught into one error log
 * entry, so a failed report never propagates to its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes the Metered Data and EXE Data XML files from each computer's SoftwareLastUsed
        /// entries. Records come only from computers whose Hardware.LastSeenDate is strictly later
        /// than lastSeenDate, and only from entries whose FileExists is true. Both files share one
        /// ordering: computer name, then publisher, then product.
        /// </summary>
        private void Report_LD_SoftwareLastUsed(string baseFileName, List<Computer> _computers, DateTime lastSeenDate)
        {
            try
            {
                var fileName = baseFileName + "-Metered Data.xml";

                // When no computer has usage data the method returns here, so neither file is
                // written and only the metered file name is logged.
                if (!_computers.Where(w => w.HasSoftwareLastUsed).Any())
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
                    return;
                }

                // PeriodStart is the earliest LastUsed across every computer with usage data,
                // ignoring the lastSeenDate filter below, so every record in the file carries the
                // same period bounds.
                var periodStart =
                    _computers.Where(w => w.HasSoftwareLastUsed)
                        .SelectMany(s => s.SoftwareLastUsed)
                        .Min(o => o.LastUsed);

                // PeriodEnd is the newest LastSuccessfulScan of any computer in the list, again
                // ignoring the lastSeenDate filter. The null-conditional only matters for an empty
                // list, which the early return has already excluded.
                var periodEnd =
                    _computers
                        .OrderByDescending(o => o.LastSuccessfulScan)
                        .FirstOrDefault()?.LastSuccessfulScan;

                // The query is deferred: it runs once for Any and again in the foreach, so the
                // records are built twice. FileSize is a nullable (its .Value is read in the EXE
                // query), so ToString gives an empty string when it has no value.
                var results =
                    _computers
                    .Where(w => w.Hardware.LastSeenDate > lastSeenDate && w.HasSoftwareLastUsed)
                    .OrderBy(o => o.Name)
                    .SelectMany(c =>
                        c.SoftwareLastUsed
                        .Where(w => w.FileExists)
                        .OrderBy(o => o.Publisher)
                        .ThenBy(o => o.Product)
                        .Select(s => new MeteredDataRecord
                        {
                            DeviceName = c.Name,
                            FileName = s.FileName,
                            FileSize = s.FileSize.ToString(),
                            FileVersion = s.Version,
                            PeriodStart = periodStart,
                            PeriodEnd = periodEnd,
                            LastUsageDate = s.LastUsed
                        })
                    );

                if (results != null && results.Any())
                {
                    // Close sits in finally, so the writer is closed even if a record throws
                    // partway through writing.
                    var writer = new MeteredDataWriter();
                    writer.Open(fileName, DATAORIGIN);

                    try
                    {
                        foreach (var result in results)
                        {
                            // Records failing IsValid are skipped without logging, so the file can
                            // hold fewer records than the query produced, or none.
                            if (result.IsValid())
                            {
                                writer.WriteRecord(result);
                            }
                        }
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
                }



                //EXE Data

                fileName = baseFileName + "-EXE Data.xml";


                // Uses the same filter and ordering as the metered records. DriveLetter is the
                // first character of FilePath and FilePath drops the first two characters, so
                // C:\Tools\app maps to drive C and path \Tools\app. A null FilePath leaves both
                // fields null.
                var exeResults =
                    _computers.Where(w => w.Hardware.LastSeenDate > lastSeenDate && w.HasSoftwareLastUsed)
                        .OrderBy(o => o.Name)
                        .SelectMany(c =>
                            c.SoftwareLastUsed
                            .Where(w => w.FileExists)
                            .OrderBy(o => o.Publisher)
                            .ThenBy(o => o.Product)
                            .Select(s => new ExeDataRecord
                            {
                                ComputerName = c.Name,
                                DriveLetter = s.FilePath?.Substring(0, 1),
                                FilePath = s.FilePath?.Substring(2),
                                FileName = s.FileName,
                                FileSize = s.FileSize.Value,
                                FileDate = new DateTime(2000, 1, 1),
                                Manufacturer = s.Publisher,
                                Product = s.Product,
                                Version = s.Version,
                                Description = s.Description
                            })
                        );

                if (exeResults != null && exeResults.Any())
                {
                    var writer = new ExeWriter();
                    writer.Open(fileName, DATAORIGIN);

                    try
                    {
                        foreach (var result in exeResults)
                        {
                            if (result.IsValid())
                                writer.WriteRecord(result);
                        }
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
                }


            }
            catch (Exception ex)
            {
                // Any exception ends the whole method here; if the metered file throws, the EXE
                // file is never attempted.
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Software Last Used Data: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one row per anti-virus product per computer. It also adds a placeholder row for
        /// each successfully scanned non-server computer that reports no product, so unprotected
        /// workstations still appear.
        /// </summary>
        private void Report_AntiVirusProducts(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var fileName = baseFileName + "-Report-AntiVirusProducts.xlsx";
                _logger.LogMessage(LogTo.Both, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + fileName);

                // Enabled and UpToDate are wrapped as bool? so this anonymous type matches the one
                // in noProducts exactly. Concat needs identical property names, types and order,
                // and the placeholder rows need null in these columns.
                var withProducts = 
                    _computers
                    .OrderBy(o => o.Name)
                        .SelectMany(c =>
                            c.AntiVirusProducts
                            .OrderByDescending(o => o.Name)
                            .Select(s => new
                            {
                                Computer_Name = c.Name,
                                Product = s.Name,
                                Enabled = new bool?(s.Enabled),
                                UpToDate = new bool?(s.UpToDate),
                                WorkstationLastSeenDate = c.Hardware.LastSeenDate,
                                LastSuccessfulScan = c.LastSuccessfulScan,
                                HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                            })
                     );

                // Servers, and computers without a successful scan, get no placeholder, so a
                // server with no product is absent from the report.
                var noProducts = 
                    _computers
                        .Where(w => w.HasSuccessfulScan && !w.HasAntiVirusProducts && !w.IsServer)
                        .Select(c => new
                        {
                            Computer_Name = c.Name,
                            Product = string.Empty,
                            Enabled = new bool?(),
                            UpToDate = new bool?(),
                            WorkstationLastSeenDate = c.Hardware.LastSeenDate,
                            LastSuccessfulScan = c.LastSuccessfulScan,
                            HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                        }
                     );

                // ToList fixes the combined rows, then the final sort by computer name and product
                // replaces the descending per-computer product order used above. This sorted
                // sequence is sorted again each time Any, Count or ToList enumerates it.
                var results =
                        withProducts.Concat(noProducts).ToList()
                    .OrderBy(o => o.Computer_Name)
                    .ThenBy(o => o.Product);

                if (
                    results.Any())
                {
                    // At 1,048,574 rows or more the extension is switched to csv and ExportAsCSV
                    // is used instead of a workbook, so name-Report-AntiVirusProducts.xlsx becomes
                    // name-Report-AntiVirusProducts.csv.
                    if (results.Count() >= 1048574)
                    {
                        fileName = Path.ChangeExtension(fileName, "csv");
                        FileHelpers.ExportAsCSV(fileName, results);
                    }
                    else
                    {
                        var excel = new ExcelHelper(fileName, "ScanWin", "Anti-Virus Products Report",
                                    "Workstation Deployed Anti-Virus Products and State");

                        excel.CreateSheet(
                            @"Anti-Virus Products",
                            "Anti-Virus Products Report",
                            results.ToList());

                        excel.Save();
                    }

                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
                }


            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Anti-Virus Products report: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one row per license-file entry of each FlexLM license server found on each
        /// computer. Computers without servers, and servers without entries, contribute no rows and
        /// get no placeholder. Rows follow computer name, then Process in descending order within a
        /// computer.
        /// </summary>
        private void Report_FlexLmLicenses(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var fileName = baseFileName + "-Report-FlexNetPublisherLicenses.xlsx";
                _logger.LogMessage(LogTo.Both, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + fileName);
                
                // Deferred query: Any, Count and then ToList or ExportAsCSV each rerun the full
                // projection.
                var results =
                    _computers
                        .OrderBy(o => o.Name)
                        .SelectMany(c =>
                            c.FlexLmLicenseServers
                            .OrderByDescending(o => o.Process)
                            .SelectMany(d =>
                                d.LicenseFileServerEntries.Select(s => new
                                {
                                    Computer_Name = c.Name,
                                    Process = d.Process,
                                    Vendor_Process = d.VendorProcess,
                                    License_File = d.LicenseFile,
                                    Log_File = d.LogFile,
                                    Value = s.Value,
                                    Value_Type = s.ValueType,
                                    Started = d.Started,
                                    WorkstationLastSeenDate = c.Hardware.LastSeenDate,
                                    LastSuccessfulScan = c.LastSuccessfulScan,
                                    HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                                }))
                        );

                if (results.Any())
                {
                    if (results.Count() >= 1048574)
                    {
                        fileName = Path.ChangeExtension(fileName, "csv");
                        FileHelpers.ExportAsCSV(fileName, results);
                    }
                    else
                    {
                        var excel = new ExcelHelper(fileName, "ScanWin", "FlexNet Publisher License Report",
                                    "FlexNet Publisher (FlexLM) license server and license file details");

                        excel.CreateSheet(
                            @"FlexNet Publisher",
                            @"FlexNet Publisher License Report",
                            results.ToList());

                        excel.Save();
                    }

                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
                }


            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "FlexNet Publisher License report: " + ex.Message);
            }
        }

    }

}
