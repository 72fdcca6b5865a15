/*
 * Builds four inventory reports from a list of scanned computers, each flattening one per-computer
 * collection (environment variables, running processes, disks or network adapters) into rows.
 * Every row repeats the computer name plus its last-seen date and scan status, so a single sheet
 * can be filtered by computer. Each method derives its file name from the shared base name, writes
 * an Excel workbook, or a CSV file once the row count reaches the threshold, and logs a warning
 * instead of writing when there are no rows. An exception inside one method is logged to the
 * console and not rethrown, so it ends only that report.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes one row per environment variable per computer, with computers in ascending name
        /// order and each computer's variables in descending name order.
        /// </summary>
        void Report_EnvironmentVariables(string baseFileName, List<Computer> _computers)
        {
            try
            {
                string Excel_Outfile = baseFileName + "-Report-EnvironmentVariables.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.System, "WMI_Inventory", "Saving Report: " + Excel_Outfile);

                // The query is deferred, so the Any, Count and export calls below each enumerate
                // the computers and re-run both sorts.
                var result = from o in _computers
                             orderby o.Name
                             from c in o.EnvironmentVariables.OrderByDescending(v => v.Name)
                             select new { Computer = o.Name, c.Name, c.Value, LastSeenDate = o.Hardware.LastSeenDate, SuccessfulScan = o.LastSuccessfulScan, SuccessfulScanRecent = o.HasRecentSuccessfulScan };

                // With no computers, or computers that have no variables, no file is created and
                // only the warning is logged.
                if (result.Any())
                {

                    // At 1,048,574 rows or more the report goes to CSV instead. For example,
                    // 1,048,573 rows still produce an .xlsx file, while 1,048,574 rows produce a
                    // .csv file.
                    if (result.Count() >= 1048574)
                    {
                        // Swaps only the extension, so "base-Report-EnvironmentVariables.xlsx"
                        // becomes "base-Report-EnvironmentVariables.csv" and the logged name no
                        // longer matches the written file.
                        Excel_Outfile = Path.ChangeExtension(Excel_Outfile, "csv");
                        FileHelpers.ExportAsCSV(Excel_Outfile, result);
                    }
                    else
                    {
                        // The workbook is written to disk only by Save; if CreateSheet throws,
                        // nothing is saved and the catch logs the error.
                        ExcelHelper excelHelper = new ExcelHelper(Excel_Outfile, "ScanWin", "Environment Variables Report", "Environment Variables Report");
                        excelHelper.CreateSheet("Environment Variables", "Environment Variables Report", result.ToList());
                        excelHelper.Save();
                    }
                }
                else _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + Excel_Outfile);

                result = null;

            }

            catch (Exception ex)
            {
                // The message carries only ex.Message, so the stack trace is not logged.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Environment Variables report: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes one row per running process per computer, sorted by computer name and then by
        /// process name descending. It carries path, command line, process and parent IDs and
        /// creation time.
        /// </summary>
        private void Report_RunningProcesses(string baseFileName, List<Computer> _computers)
        {
            try
            {
                string Excel_Outfile = baseFileName + "-Report-RunningProcesses.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.System, "WMI_Inventory", "Saving Report: " + Excel_Outfile);

                var result = from o in _computers
                             orderby o.Name
                             from c in o.RunningProcesses.OrderByDescending(p => p.Name)
                             select new { Computer = o.Name, c.Name, c.ExecutablePath, c.CommandLine, c.ProcessId, c.ParentProcessId, c.CreationTime, LastSeenDate = o.Hardware.LastSeenDate, SuccessfulScan = o.LastSuccessfulScan, SuccessfulScanRecent = o.HasRecentSuccessfulScan };

                if (result.Any())
                {

                    // Uses the same row threshold and CSV fallback as the other reports. Count
                    // walks the whole sequence, so on large inventories the query runs a second
                    // time before export.
                    if (result.Count() >= 1048574)
                    {
                        Excel_Outfile = Path.ChangeExtension(Excel_Outfile, "csv");
                        FileHelpers.ExportAsCSV(Excel_Outfile, result);
                    }
                    else
                    {
                        ExcelHelper excelHelper = new ExcelHelper(Excel_Outfile, "ScanWin", "Running Processes Report", "Running processes details");
                        excelHelper.CreateSheet("Running Processes", "Running Processes Report", result.ToList());
                        excelHelper.Save();
                    }
                }
                else _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + Excel_Outfile);

                result = null;

            }

            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Running Processes report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per disk per computer, with the disks of each computer in descending
        /// device order.
        /// </summary>
        private void Report_Disks(string baseFileName, List<Computer> _computers)
        {            
            try
            {
                string Excel_Outfile = baseFileName +  "-Report-Disks.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.System, "WMI_Inventory", "Saving Report: " + Excel_Outfile);

                var result = from o in _computers
                             orderby o.Name
                             from c in o.Hardware.Disks.OrderByDescending(d => d.Device)
                             select new { Computer = o.Name,
                                          c.Device,
                                          c.Serial,
                                          SizeMB = c.Size > 0 ? c.Size / 1024 /1024 : 0,
                                          FreeMB = c.Free > 0 ? c.Free / 1024 / 1024 : 0 ,                                          
                                          LastSeenDate = o.Hardware.LastSeenDate,
                                          SuccessfulScan = o.LastSuccessfulScan,
                                          SuccessfulScanRecent = o.HasRecentSuccessfulScan };

                if (result.Any())
                {

                    if (result.Count() >= 1048574)
                    {
                        Excel_Outfile = Path.ChangeExtension(Excel_Outfile, "csv");
                        FileHelpers.ExportAsCSV(Excel_Outfile, result);
                    }
                    else
                    {
                        // Sheet and workbook titles differ per report, but the creation,
                        // CreateSheet and Save order is the same in all four methods.
                        ExcelHelper excelHelper = new ExcelHelper(Excel_Outfile, "ScanWin", "Disks Report", "Disks details");
                        excelHelper.CreateSheet("Disks", "Disks Report", result.ToList());
                        excelHelper.Save();
                    }
                }
                else _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + Excel_Outfile);

                result = null;

            }

            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Disks report: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Writes one row per network adapter per computer, with each computer's adapters in
        /// descending Index order.
        /// </summary>
        private void Report_NetworkAdapters(string baseFileName, List<Computer> _computers)
        {
            try
            {
                string Excel_Outfile = baseFileName + "-Report-NetworkAdapters.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.System, "WMI_Inventory", "Saving Report: " + Excel_Outfile);

                var result = from o in _computers
                             orderby o.Name
                             from c in o.Hardware.NetworkAdapters.OrderByDescending(n => n.Index)
                             select new
                             {
                                 // Adapter fields are copied as they are, so the form of IPs,
                                 // Subnet, Gateway and DNS in the output depends on how the
                                 // exporter renders those property types.
                                 Computer = o.Name,
                                 c.Index,
                                 c.Manufacturer,                                 
                                 c.Name,
                                 c.IsPhysical,
                                 c.IsEnabled,
                                 c.MAC,
                                 c.IPs,
                                 c.Subnet,
                                 c.Gateway,
                                 c.DNS,
                                 c.DHCP,
                                 LastSeenDate = o.Hardware.LastSeenDate,
                                 SuccessfulScan = o.LastSuccessfulScan,
                                 SuccessfulScanRecent = o.HasRecentSuccessfulScan
                             };

                if (result.Any())
                {

                    // A .csv file is written here too once the rows reach the threshold.
                    if (result.Count() >= 1048574)
                    {
                        Excel_Outfile = Path.ChangeExtension(Excel_Outfile, "csv");
                        FileHelpers.ExportAsCSV(Excel_Outfile, result);
                    }
                    else
                    {
                        ExcelHelper excelHelper = new ExcelHelper(Excel_Outfile, "ScanWin", "Network Adapter Report", "Network adapter details");
                        excelHelper.CreateSheet("Network Adapters", "Network Adapters Report", result.ToList());
                        excelHelper.Save();
                    }
                }
                else _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + Excel_Outfile);

                result = null;

            }

            catch (Exception ex)
            {
                // Like the other reports, a failure here is logged and swallowed, so the caller
                // gets no sign that this file was not written.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Network Adapters report: " + ex.Message);
            }
        }
    }
}
