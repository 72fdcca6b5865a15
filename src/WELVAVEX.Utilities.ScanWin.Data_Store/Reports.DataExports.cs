/*
 * Builds three exports from a list of scanned computers: an ESI Data XML file of product records,
 * a Hardware Data XML file, and an Excel scan status workbook. The two XML methods keep only
 * computers seen after a cutoff date, project them into record objects, merge several deferred
 * LINQ sequences and stream the result to a writer opened with the class's DATAORIGIN value and
 * closed in a finally block. The scan status method covers every computer with no date filter and
 * writes a summary sheet and an errors sheet, each only when it has rows. Every method catches and
 * logs its own exceptions, so a failure in one export never reaches the caller and the caller can
 * still run the other exports.
 */
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        #region reports

        /// <summary>
        /// Gathers six record sources per computer: Exchange edition, SQL editions, installed
        /// software, operating system, serial numbers and the shared computer licensing flag. The
        /// date test is strict, so a computer last seen exactly at lastSeenDate is left out.
        /// </summary>
        void Report_LD_EsiData(string baseFileName, List<Computer> _computers, DateTime lastSeenDate)
        {
            try
            {
                string fileName = baseFileName + "-ESI Data.xml";

                _logger.LogMessage(LogTo.Log, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + fileName);

                //Exchange Edition
                var edition = _computers.Where(w => {
                        // Exchange is filtered on its own ScanDate rather than
                        // Hardware.LastSeenDate, and a null Edition drops the computer. Product
                        // joins the two parts with a space, so product "Exchange Server" with
                        // edition "Standard" becomes "Exchange Server Standard".
                        if (w.ExchangeInstance != null &&
                            w.ExchangeInstance.Edition != null &&
                            w.ExchangeInstance.ScanDate > lastSeenDate)
                            return true;
                        return false;
                        }).Select(s =>
                            new MsiDataRecord
                            {
                                ComputerName = s.Name,
                                Publisher = "Microsoft",
                                Product = s.ExchangeInstance.Product + " " + s.ExchangeInstance.Edition,
                                Version = s.ExchangeInstance.Version,
                            });

                //SQL Editions
                var editions = _computers.Where(w => w.Hardware.LastSeenDate > lastSeenDate).SelectMany(c => c.SqlInstances.Select(s =>
                            new MsiDataRecord
                            {
                                ComputerName = c.Name,
                                Publisher = "Microsoft",
                                Product = s.ProductNameFromVersion + " " + s.Edition,
                                Version = string.Empty,
                                Metric = GetSqlMetricFromProductName(s.Edition)
                            }));

                //Software
                var software = _computers.Where(w => w.Hardware.LastSeenDate > lastSeenDate).SelectMany(c => c.SoftwareInstalls.Select(s =>
                            new MsiDataRecord
                            {
                                ComputerName = c.Name,
                                Publisher = ExtensionMethods.WithMaxLength(s.Publisher, 255),
                                Product = ExtensionMethods.WithMaxLength(s.Product, 255),
                                Version = ExtensionMethods.WithMaxLength(s.Version, 180)
                            }));

                //OS
                var os = _computers.Where(w => {
                    // A computer with no operating system string yields no OS record. Replace
                    // strips every "Microsoft " occurrence, so "Microsoft Windows Server 2019
                    // Standard" is written as "Windows Server 2019 Standard", but the metric is
                    // worked out from the unstripped name.
                    if (!string.IsNullOrEmpty(w.Hardware.OperatingSystem) &&
                        w.Hardware.LastSeenDate > lastSeenDate) return true;
                        return false;
                        }).Select(s =>
                            new MsiDataRecord
                            {
                                ComputerName = s.Name,
                                Publisher = "Microsoft",
                                Product = s.Hardware.OperatingSystem.Replace("Microsoft ", ""),
                                Version = s.Hardware.OsVersion,
                                Metric = GetOsMetricFromProductName(s.Hardware.OperatingSystem)

                            });

                //Serial Numbers
                var serials = _computers.OrderBy(o => o.Name).Where(w => {
                        // HasSerialNumbers gates the SelectMany, and each serial's Type becomes
                        // the record's Metric.
                        return w.Hardware.LastSeenDate > lastSeenDate && w.HasSerialNumbers;
                        }).SelectMany(c => c.SerialNumbers.Select(s =>
                            new MsiDataRecord
                            {
                                ComputerName = c.Name,
                                Publisher = s.Publisher,
                                Product = s.Product,
                                Version = s.Version,
                                Metric = s.Type,
                            }));

                //SCL License
                var scl = _computers.Where(w => {
                    // Only a flag that is true yields a record, and each such computer gets
                    // exactly one fixed record with an empty version.
                    if (w.Hardware.MsSCL != null &&
                        w.Hardware.MsSCL == true &&
                        w.Hardware.LastSeenDate > lastSeenDate) return true;
                        return false;
                        }).Select(s =>
                        new MsiDataRecord
                        {
                            ComputerName = s.Name,
                            Publisher = "Microsoft",
                            Product = "Shared Computer Licensing Enabled",
                            Version = string.Empty
                        });

                // The merged query is deferred. Any, the foreach and Count each run the whole
                // pipeline again and build new record objects each time. The final sort puts rows
                // in computer, publisher, product and version order, whatever order each source
                // had.
                var data = software.Concat(editions).Concat(os).Concat(edition).Concat(serials).Concat(scl).OrderBy(o => o.ComputerName).
                                            ThenBy(o => o.Publisher).
                                            ThenBy(o => o.Product).
                                            ThenBy(o => o.Version).Distinct();

                // When the query is empty no writer is created, so no file is produced and only a
                // "No Data" line is logged.
                if (data.Any())
                {
                    var writer = new MsiWriter();
                    // Open is outside the inner try, so if it throws, Close is not called and the
                    // outer catch logs the error.
                    writer.Open(fileName, DATAORIGIN);

                    try
                    {
                        foreach (var item in data)
                            writer.WriteRecord(item);
                    }
                    finally
                    {
                        // Close runs even when WriteRecord throws. The exception then reaches the
                        // outer catch, and the statistic below is skipped.
                        writer.Close();
                    }
                    // Count enumerates the query a further time, so the number logged comes from a
                    // fresh run rather than from the loop above.
                    _logger.LogStatistic("ESI Records Exported", string.Format("{0}", data.Count()));
                }
                else
                    _logger.LogMessage(LogTo.Log, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The caller gets no signal that the export
                // failed.
                _logger.LogMessage(LogTo.Log, MessageLevel.Error, "WMI_Inventory", "Error saving ESI Data: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes one record per computer seen after the cutoff, plus one record per enabled
        /// Hyper-V guest on those hosts.
        /// </summary>
        void Report_LD_HardwareData(string baseFileName, List<Computer> _computers, DateTime lastSeenDate)
        {
            try
            {
                string fileName = baseFileName + "-Hardware Data.xml";

                _logger.LogMessage(LogTo.Log, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + fileName);

                var data = _computers.Where(w => w.Hardware.LastSeenDate > lastSeenDate).Select(c =>
                        new HardwareDataRecord
                        {
                            DeviceName = c.Name,
                            DomainName = c.Hardware.Domain,
                            OperatingSystem = c.Hardware.OperatingSystem,
                            ServicePack = c.Hardware.ServicePack,
                            Make = c.Hardware.Make,
                            Model = c.Hardware.Model,
                            DeviceType = c.Hardware.Class,
                            PhysicalOrVirtual = c.Hardware.IsVirtualString,
                            IPAddress = c.Hardware.IpAddress,
                            CPUName = c.Hardware.CpuName,
                            NumberPhysicalCPUs = c.Hardware.CpuCount,
                            CPUCores = c.Hardware.CpuCores,
                            CPUThreads = c.Hardware.CoreThreads,
                            NumberLogicalCPUs = c.Hardware.CpuLogical,
                            MultiThreadingEnabled = c.Hardware.MultiThreading,
                            CPUSpeedInMHz = c.Hardware.CpuSpeed.ToString(),
                            BIOSDate = c.Hardware.BiosDate,
                            LastSeenDate = c.Hardware.LastSeenDate,
                            RAM = c.Hardware.RamInBytes,
                            SerialNumber = c.Hardware.SerialNumber,                            
                            LastLoggedOnUser = c.Hardware.User,
                            VirtualisationType = c.Hardware.VirtualisationType,
                            Description = c.Hardware.SystemSku
                        });

                //Virtual Machines
                var virtualData = _computers.Where(w => {
                    // A host needs HyperVEnabled true, at least one virtual machine and a
                    // LastSeenDate after the cutoff. Guests marked not Enabled are skipped. A
                    // vCpuCount of zero or less becomes null, so 0 is written as empty while 4
                    // stays 4. Each guest takes its host's LastSeenDate.
                    if (w.Hardware.HyperVEnabled == true &&
                        w.VirtualMachines.Any() &&
                        w.Hardware.LastSeenDate > lastSeenDate) return true;
                    return false; }).
                        SelectMany(c => c.VirtualMachines.Where(w => w.Enabled).Select(v =>
                        new HardwareDataRecord
                        {
                            DeviceName = v.Name,
                            PhysicalOrVirtual = "Virtual",
                            PhysicalHost = c.Name,
                            NumberPhysicalCPUs = v.vCpuCount <= 0 ? null : v.vCpuCount,
                            VirtualisationType = "Microsoft",
                            LastSeenDate = c.Hardware.LastSeenDate
                        }));

                // Concat is still deferred, so nothing is evaluated until Any below.
                data = data.Concat(virtualData);

                if (data.Any())
                {
                    var writer = new HardwareWriter();
                    writer.Open(fileName, DATAORIGIN);

                    try
                    {
                        // Sorting by DeviceName interleaves guests with physical machines. The
                        // records changed inside this loop are the fresh objects of this
                        // enumeration only.
                        foreach (var item in data.OrderBy(o => o.DeviceName))
                        {
                            // This branch matches any record whose PhysicalOrVirtual is "Virtual",
                            // including scanned computers whose IsVirtualString gives that value,
                            // not only the Hyper-V guests. For a scanned VM with NumberLogicalCPUs
                            // 8 and CpuCount 1, the record is written with NumberPhysicalCPUs 8
                            // and no core, thread or logical figures. Hyper-V guests have no
                            // logical count, so their vCpuCount is kept.
                            if (item.PhysicalOrVirtual == "Virtual")
                            {
                                //Set physical cpu count to logical
                                if (item.NumberLogicalCPUs != null)
                                    item.NumberPhysicalCPUs = item.NumberLogicalCPUs;

                                //Clear core, thread and multithreading details
                                item.CPUCores = null;
                                item.CPUThreads = null;
                                // The logical count is copied into NumberPhysicalCPUs above before
                                // it is cleared here. Swapping the two steps would write null
                                // instead.
                                item.NumberLogicalCPUs = null;
                                item.MultiThreadingEnabled = null;
                            }
                            

                            writer.WriteRecord(item);
                        }
                    }
                    finally
                    {
                        writer.Close();
                    }
                    // Count runs the query again, including the projections. The mutation in the
                    // loop above does not carry over to this count.
                    _logger.LogStatistic("Hardware Records Exported", string.Format("{0}", data.Count()));
                }
                else
                    _logger.LogMessage(LogTo.Log, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Log, MessageLevel.Error, "WMI_Inventory", "Error saving Hardware Data: " + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the XML exports, this one takes no cutoff date and lists every computer in the
        /// list.
        /// </summary>
        void Report_ScanStatus(string baseFileName, List<Computer> _computers)
        {
            try
            {
                string fileName = baseFileName + "-Report-ScanStatus.xlsx";

                _logger.LogMessage(LogTo.Log, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + fileName);

                // ScanTimeInSeconds is zero unless ScanFinish is later than ScanStart. A start at
                // 10:00:00 and a finish at 10:01:30 gives 90, while a finish equal to or earlier
                // than the start gives 0.
                var recordsSummary = _computers.OrderBy(o => o.DiscoveryName).Select(s =>
                                               new
                                               {
                                                   s.DiscoveryName,
                                                   s.ConnectedIpAddress,
                                                   ComputerName = s.Name,
                                                   Domain = s.Hardware.Domain,
                                                   ScanDate = s.ScanStart,
                                                   ScanTimeInSeconds = (s.ScanFinish > s.ScanStart ? s.ScanFinish - s.ScanStart : TimeSpan.Zero).TotalSeconds,
                                                   ErrorMessage = s.ErrorMessage.RemoveExtendedCharacters(),
                                                   s.LastSuccessfulScan,
                                                   s.HasRecentSuccessfulScan,
                                                   s.HasSoftwareInstall,
                                                   s.HasSqlInstance,
                                                   s.HasExchangeInstance,
                                                   s.HasSerialNumbers,
                                                   s.HasSoftwareLogs,
                                                   s.HasAntiVirusProducts,
                                                   s.HasEnvironmentVariables,
                                                   s.HasSoftwareLastUsed,
                                                   s.HasErrors,
                                                   s.HasFiles,
                                                   s.HasRunningProcesses,
                                                   s.HasRegistryKeys
                                               });

                    

                // Produces one row per entry in a computer's Errors, so computers without errors
                // add no rows. ConnectedIpAddress is renamed IPAddress here.
                var recordsErrors = _computers.OrderBy(o => o.DiscoveryName). 
                                               SelectMany(c => c.Errors.Select(e => 
                                               new
                                                      {
                                                         DiscoveryName = c.DiscoveryName,
                                                         IPAddress = c.ConnectedIpAddress,
                                                         ComputerName = c.Name,
                                                         Domain = c.Hardware.Domain,
                                                         ScanDate = c.ScanStart,
                                                         Source = e.Source,
                                                         Message = e.Message

                                                      }));

                // A workbook is created only when at least one of the two sheets has rows. Each
                // sheet is then added only if it has its own rows, so a saved workbook may hold
                // just one sheet.
                if (recordsSummary.Any() || recordsErrors.Any())
                {
                    var excel = new ExcelHelper(fileName, "ScanWin", "Scan Status Report", "Computer Scan Status");

                    if (recordsSummary.Any())
                        excel.CreateSheet("Scan Status", "Computer Scan Status Report", recordsSummary.ToList(), null);

                    if (recordsErrors.Any())
                        excel.CreateSheet("Scan Errors", "Computer Scan Errors Report", recordsErrors.ToList(), null);

                    // Nothing is written until Save, so an exception in CreateSheet leaves no file
                    // and is logged by the catch below.
                    excel.Save();
                }
                else
                    _logger.LogMessage(LogTo.Log, MessageLevel.Information, "WMI_Inventory", "No Data: " + fileName);
            }
            catch (Exception ex)
            {
                // As in the other exports, the error is logged with its message only and is not
                // rethrown.
                _logger.LogMessage(LogTo.Log, MessageLevel.Error, "WMI_Inventory", "Error saving Scan Status report: " + ex.Message);
            }
        }

        #endregion
    }
}
