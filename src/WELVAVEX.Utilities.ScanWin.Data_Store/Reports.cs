/*
 * Builds Excel inventory reports from the scanned computers held in the shared data store.
 * SaveExcelReports reads the computer list once, works out a last-seen cutoff from the options,
 * and then calls each enabled report method in a fixed order, passing each the same base file name
 * and list. Each report method in this file builds its own file name from the base name, flattens
 * the computers into rows with LINQ, and writes a workbook through ExcelHelper, or logs a warning
 * when there are no rows. Each of these methods catches and logs its own exceptions, so one failed
 * report does not stop the reports after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        #region Variables
        private IDataStore _datastore;
        private ILogger _logger;
        private IOptions _options;
        private const string DATAORIGIN = "WELVAVEX ScanWin";
        #endregion

        #region Constructors
        /// <summary>
        /// Takes the logger, options and data store singletons. The computer list itself is read
        /// from the data store on each SaveExcelReports call, so it reflects the data present then
        /// rather than at construction.
        /// </summary>
        public Reports()
        {
            _logger = Serilogger.Instance;
            _options = Options.Instance;
            _datastore = DataStore.Instance;
        }
        #endregion

        /// <summary>
        /// baseFileName is a path prefix that the reports here extend with
        /// "-Report-&lt;name&gt;.xlsx". For example, "C:\Out\Scan" gives
        /// "C:\Out\Scan-Report-Hardware.xlsx".
        /// </summary>
        public void SaveExcelReports(string baseFileName)
        {
            var _computers = _datastore.Computers;
            // The setting is negated so that AddDays moves back in time. A setting of 90 gives
            // -90, so the cutoff is the current local time minus 90 days.
            var lastSeenDays = _options.AppSetting_ExportLastSeenDays * -1;
            var lastSeenDate = DateTime.Now.AddDays(lastSeenDays);

            // With no computers, nothing is written and no statistic is logged.
            if (_computers == null || !_computers.Any())
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "No data to save...");
                return;
            }

            // The statistic counts computers whose ErrorOccurred is false, whether or not any
            // report below produces rows for them.
            if (_options.InventoryRequested)
                _logger.LogStatistic("Computers Successfully Inventoried", _computers.Where(w => w.ErrorOccurred == false).Count().ToString());

            #region Determine which reports to run
            // These switches are locals with fixed initial values and are not read from the
            // options, so enabling or disabling a report means changing its initializer here.
            var Sys_EsiData = false;
            var Sys_HardwareData = false;
            var Sys_ScanStatus = false;
            var Sys_ExchangeInstances = false;
            var Sys_SqlInstances = false;
            var Sys_Hardware = false;
            var Sys_AntivirusProducts = false;
            var Sys_SoftwareInstalls = false;
            var Sys_FileSearch = false;
            var Sys_PublishersSoftware = false;
            var Sys_FlexLM = false;
            var Sys_EnvironmentVariables = false;
            var Sys_SoftwareLogging = false;
            var Sys_AutodeskScoutReport = true;
            var Sys_ProcessesRunning = false;
            var Sys_LastUsed = false;
            var Sys_Disks = false;
            var Sys_EthernetPorts = false;
            var Sys_Siemens = false;
            var Sys_LicenseBorrowing = false;

            #endregion Determine which reports to run

            // Reports run in the order of these if statements, not in the order the switches are
            // declared. Every report that takes lastSeenDate gets the same cutoff.
            if (Sys_SqlInstances)
                Report_SqlInstances(baseFileName, _computers);

            if (Sys_Hardware)
                Report_Hardware(baseFileName, _computers);

            if (Sys_SoftwareInstalls)
                Report_SoftwareInstalls(baseFileName, _computers);

            if (Sys_EsiData)
                Report_LD_EsiData(baseFileName, _computers, lastSeenDate);

            if (Sys_HardwareData)
                Report_LD_HardwareData(baseFileName, _computers, lastSeenDate);

            if (Sys_ScanStatus)
                Report_ScanStatus(baseFileName, _computers);

            if (Sys_ExchangeInstances)
                Report_ExchangeInstances(baseFileName, _computers);

            if (Sys_FileSearch)
                Report_Files(baseFileName, _computers);

            if (Sys_PublishersSoftware)
                Report_PublisherSerialsAndSoftware(baseFileName, _computers, lastSeenDate);

            if (Sys_SoftwareLogging)
                Report_SoftwareLog(baseFileName, _computers);

            if (Sys_AutodeskScoutReport)
                Report_AutodeskScoutReport(baseFileName, _computers, lastSeenDate);

            if (Sys_LastUsed)
                Report_LD_SoftwareLastUsed(baseFileName, _computers, lastSeenDate);

            if (Sys_AntivirusProducts)
                Report_AntiVirusProducts(baseFileName, _computers);

            if (Sys_FlexLM)
                Report_FlexLmLicenses(baseFileName, _computers);

            if (Sys_EnvironmentVariables)
                Report_EnvironmentVariables(baseFileName, _computers);

            if (Sys_ProcessesRunning)
                Report_RunningProcesses(baseFileName, _computers);

            if (Sys_Disks)
                Report_Disks(baseFileName, _computers);

            if (Sys_EthernetPorts)
                Report_NetworkAdapters(baseFileName, _computers);

            if (Sys_Siemens)
                Report_Siemens(baseFileName, _computers);

            if (Sys_LicenseBorrowing)
                Report_LicenseBorrowing(baseFileName, _computers);
        }

        #region Private methods
        /// <summary>
        /// Writes one row per SQL Server instance. Computers are sorted by name, and each
        /// computer's instances are sorted by ProductNameFromVersion.
        /// </summary>
        private void Report_SqlInstances(string baseFileName, List<Computer> _computers)
        {
            try
            {
                //Instances
                var dataFile = String.Concat(baseFileName, "-Report-", "SqlInstances", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                // The query is deferred and runs when Any and ToList are called. Both calls sit
                // inside the try, so an exception during projection, such as a null SqlInstances
                // collection passed to SelectMany, is logged by the catch below.
                var saveData = _computers.OrderBy(o => o.Name).SelectMany
                    (c => c.SqlInstances.OrderBy(o => o.ProductNameFromVersion).Select
                (s => new
                {
                    DiscoveryName = c.DiscoveryName,
                    ComputerName = c.Name,
                    SqlInstanceName = s.InstanceName,
                    Manufacturer = "Microsoft",
                    ProductName = s.ProductNameFromVersion,
                    Edition = s.Edition,
                    InstalledVersion = s.Version,
                    InstalledServicePack = s.ServicePack,
                    IsClusteredInstance = s.IsClustered,
                    LanguageCode = s.LanguageCode,
                    InstallPath = s.InstallPath,
                    DataPath = s.DataPath,
                    LastSeenDate = c.Hardware.LastSeenDate,
                    LastSuccessfulScan = c.LastSuccessfulScan,
                    HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                })
                );

                // Any runs the query once to test for rows, and ToList runs it again to build the
                // sheet.
                if (saveData.Any())
                {
                    var excel = new ExcelHelper(dataFile, "ScanWin", "SQL Instances Report", "Microsoft SQL Server Instances");
                    excel.CreateSheet("SQL Instances", "Microsoft SQL Server Instances Report", saveData.ToList());
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, and the method then returns normally so
                // SaveExcelReports goes on to the next report.
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving SQL Instance report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per successfully scanned computer, then adds or enriches rows for Hyper-V
        /// guest machines reported by their hosts.
        /// </summary>
        private void Report_Hardware(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var dataFile = String.Concat(baseFileName, "-Report-", "Hardware", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                // Materialised with ToList because the merge below changes items in place and
                // appends new ones. Computers without a successful scan add no row of their own
                // here.
                var saveData = _computers.Where(w => w.HasSuccessfulScan).Select
                (c => new HardwareReportItem
                {
                    Discovery_Name = c.DiscoveryName,
                    Computer_Name = c.Name,
                    Domain = c.Hardware.Domain,
                    Operating_System = c.Hardware.OperatingSystem,
                    Service_Pack = c.Hardware.ServicePack,
                    Make = c.Hardware.Make,
                    Model = c.Hardware.Model,
                    Class = c.Hardware.Class,
                    Is_Virtual = c.Hardware.IsVirtual,
                    Is_Virtual_String = c.Hardware.IsVirtualString,
                    IP_Address = c.Hardware.IpAddress,
                    CPU_Name = c.Hardware.CpuName,
                    CPU_Count = c.Hardware.CpuCount,
                    CPU_Cores = c.Hardware.CpuCores,
                    Core_Threads = c.Hardware.CoreThreads,
                    CPU_Logical = c.Hardware.CpuLogical,
                    Multi_Threading = c.Hardware.MultiThreading,
                    CPU_Speed = c.Hardware.CpuSpeed,
                    BIOS_Date = c.Hardware.BiosDate,
                    Windows_Install_Date = c.Hardware.WindowsInstallDate,
                    Battery = c.Hardware.Battery,
                    Last_Seen_Date = c.Hardware.LastSeenDate,
                    RAM_In_Bytes = c.Hardware.RamInBytes,
                    Serial_Number = c.Hardware.SerialNumber,
                    User = c.Hardware.User,
                    Virtualisation_Type = c.Hardware.VirtualisationType,
                    HyperV_Enabled = c.Hardware.HyperVEnabled,
                    Last_Contact_Date = c.ScanStart,
                    LCID = c.Hardware.Lcid,
                    LCID_Code = c.Hardware.LcidCode,
                    LCID_Name = c.Hardware.LcidName,
                    Time_Zone = c.Hardware.TimeZone,
                    Last_Successful_Scan = c.LastSuccessfulScan,
                    Has_Recent_Successful_Scan = c.HasRecentSuccessfulScan,
                    Error_Occurred = c.ErrorOccurred,
                    Error_Message = c.ErrorMessage,
                    MS_Shared_Computer_Licensing = c.Hardware.MsSCL
                }).ToList();

                // Add any Virtual computers for hosts with Hyper-V enabled.
                foreach (var host in _computers.Where(w => w.Hardware.HyperVEnabled == true && w.VirtualMachines.Any()))
                {
                    // The hosts come from the full computer list, so a host whose own scan failed
                    // can still contribute its guests. A vCpuCount of zero or less becomes null,
                    // which leaves the CPU count empty instead of recording 0.
                    var virtualComputers = host.VirtualMachines.Select
                        (v => new HardwareReportItem
                        {
                            Computer_Name = v.Name,
                            Parent_Host = host.Name,
                            CPU_Count = v.vCpuCount > 0 ? v.vCpuCount : null,
                            Is_Enabled = v.Enabled,
                            Virtualisation_Type = "Microsoft",
                            Is_Virtual = true,
                            Is_Virtual_String = "Virtual",
                            Windows_Install_Date = v.InstallDate
                        });

                    // Merge in any other details for virtual machine
                    foreach (var virtualComputer in virtualComputers)
                    {
                        // Matching uses Computer_Name with a case-insensitive invariant
                        // comparison, and the first match wins. For example, a guest "SRV01" under
                        // host "HV1" matches a scanned row "srv01" and gives it Parent_Host "HV1".
                        // Appended guests are in saveData too, so if a later host lists the same
                        // name, that row is matched and its Parent_Host becomes the later host.
                        var target = saveData.Where(w => w.Computer_Name.Equals(virtualComputer.Computer_Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                        if (target != null)
                        {
                            // Host-side facts (parent, enabled state and virtual flags) always
                            // overwrite the scanned values.
                            target.Parent_Host = virtualComputer.Parent_Host;
                            target.Is_Enabled = virtualComputer.Is_Enabled;
                            target.Is_Virtual = virtualComputer.Is_Virtual;
                            target.Is_Virtual_String = virtualComputer.Is_Virtual_String;
                            target.Virtualisation_Type = virtualComputer.Virtualisation_Type;
                            // Install date and CPU count are filled only when the scan left them
                            // empty, so values from the guest's own scan take priority.
                            if (!target.Windows_Install_Date.HasValue)
                                target.Windows_Install_Date = virtualComputer.Windows_Install_Date;
                            if (!target.CPU_Count.HasValue)
                                target.CPU_Count = virtualComputer.CPU_Count;
                        }
                        else
                        {
                            // Add any "missing" VM's;
                            saveData.Add(virtualComputer);
                        }
                    }
                }

                // This is empty only when no computer scanned successfully and no Hyper-V host
                // reported any guests.
                if (saveData.Any())
                {
                    var excel = new ExcelHelper(dataFile, "ScanWin", "Hardware Report", "Computer Hardware Report");
                    excel.CreateSheet("Hardware", "Computer Hardware Report", saveData);
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Hardware report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per installed product per computer. Computers are sorted by name, and
        /// each computer's installs are sorted by publisher and then product.
        /// </summary>
        private void Report_SoftwareInstalls(string baseFileName, List<Computer> _computers)
        {
            try
            {
                //'all install entries from each computer, based on last inventory.
                var dataFile = String.Concat(baseFileName, "-Report-", "SoftwareInstalls", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                var saveData = _computers.OrderBy(o => o.Name).SelectMany
                    (c => c.SoftwareInstalls.OrderBy(o => o.Publisher).ThenBy(o => o.Product).Select
                (s => new
                {
                    DiscoveryName = c.DiscoveryName,
                    ComputerName = c.Name,
                    Publisher = s.Publisher,
                    Product = s.Product,
                    Version = s.Version,
                    InstallDate = s.InstallDate,
                    InstallPath = s.InstallPath,
                    LastSeenDate = c.Hardware.LastSeenDate,
                    LastSuccessfulScan = c.LastSuccessfulScan,
                    HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                })
                );

                // Count runs the deferred query over every computer. Any, the second Count and
                // ToList below each run it again.
                if (_options.InventoryRequested)
                    _logger.LogStatistic("ESI Items Inventoried", saveData.Count().ToString());

                if (saveData.Any())
                {
                    // An Excel worksheet holds at most 1,048,576 rows. At or above this threshold
                    // the rows go to a CSV file instead. For example,
                    // "Scan-Report-SoftwareInstalls.xlsx" becomes
                    // "Scan-Report-SoftwareInstalls.csv".
                    if (saveData.Count() >= 1048574)
                    {
                        dataFile = Path.ChangeExtension(dataFile, "csv");
                        FileHelpers.ExportAsCSV(dataFile, saveData);
                    }
                    else
                    {
                        var excel = new ExcelHelper(dataFile, "ScanWin", "Software Installs Report", "Per-Computer Software Installs");
                        excel.CreateSheet("Software Installs", "Per-Computer Software Installs Report", saveData.ToList());
                        excel.Save();
                    }
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Software report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per computer that has an Exchange instance, taken from its single
        /// ExchangeInstance, sorted by computer name.
        /// </summary>
        private void Report_ExchangeInstances(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var dataFile = String.Concat(baseFileName, "-Report-", "ExchangeInstances", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                // Because of the HasExchangeInstance filter, ExchangeInstance is read only for
                // computers that report one.
                var saveData = _computers.Where(w => w.HasExchangeInstance).OrderBy(o => o.Name).Select
                (c => new
                {
                    DiscoveryName = c.DiscoveryName,
                    ComputerName = c.Name,
                    Manufacturer = "Microsoft",
                    ProductName = c.ExchangeInstance.Product,
                    Edition = c.ExchangeInstance.Edition,
                    InstalledVersion = c.ExchangeInstance.Version,
                    ScanDate = c.ExchangeInstance.ScanDate,
                    LastSeenDate = c.Hardware.LastSeenDate,
                    LastSuccessfulScan = c.LastSuccessfulScan,
                    HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
                });

                if (saveData.Any())
                {
                    var excel = new ExcelHelper(dataFile, "ScanWin", "Exchange Instances Report", "Microsoft Exchange Server Instances");
                    excel.CreateSheet("Exchange Instances", "Microsoft Exchange Server Instances Report", saveData.ToList());
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Exchange Instance report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per found file. Computers are sorted by name, and each computer's files
        /// are sorted by description and then file name.
        /// </summary>
        private void Report_Files(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var dataFile = String.Concat(baseFileName, "-Report-", "Files", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                // GetFileDecodedContentsAsString is called once per file each time the query is
                // enumerated, which here means both the Any and the ToList call.
                var saveData = _computers.OrderBy(o => o.Name).SelectMany
                    (c => c.Files.OrderBy(o => o.Description).ThenBy(o => o.FileName).Select
                (f => new
                {
                    DiscoveryName = c.DiscoveryName,
                    ComputerName = c.Name,
                    Description = f.Description,
                    FileName = f.FileName,
                    FilePath = f.FilePath,
                    Publisher = f.Publisher,
                    Size = f.Size,
                    CreatedDate = f.CreatedDate,
                    LastWriteDate = f.LastWriteDate,
                    DecodedContents = GetFileDecodedContentsAsString(f.DecodedContents),
                    LastSeenDate = c.Hardware.LastSeenDate,
                    LastSuccessfulScan = c.LastSuccessfulScan
                })
                );

                if (saveData.Any())
                {
                    var excel = new ExcelHelper(dataFile, "ScanWin", "Files Report", "Per-Computer Files Found");
                    excel.CreateSheet("Files", "Per-Computer Files Found Report", saveData.ToList());
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Files report: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a two-sheet workbook from recently seen computers: their serial numbers, and
        /// their installed software from the publishers that GetPublishersFromSerialNumbers
        /// returns.
        /// </summary>
        private void Report_PublisherSerialsAndSoftware(string baseFileName, List<Computer> _computers, DateTime lastSeenDate)
        {
            try
            {
                var dataFile = String.Concat(baseFileName, "-Report-", "PublishersSoftware", ".xlsx");

                _logger.LogMessage(LogTo.Both, MessageLevel.Important, "WMI_Inventory", "Saving Report: " + dataFile);

                // The publisher list is taken once and reused for every install filtered below.
                var publishers = GetPublishersFromSerialNumbers();
                // The comparison is strict, so a computer whose LastSeenDate equals the cutoff
                // exactly is left out. This query is deferred and is re-run by each of the two
                // queries built on it.
                var computers = _computers.Where(w => w.Hardware.LastSeenDate > lastSeenDate).OrderBy(o => o.Name);

                // Computers with a null SerialNumbers collection are skipped instead of failing
                // SelectMany.
                var serials = computers.Where(w => w.SerialNumbers != null).SelectMany
                    (c => c.SerialNumbers.OrderBy(o => o.Publisher).ThenBy(o => o.Product).Select
                (s => new
                {
                    ComputerName = c.Name,
                    Publisher = s.Publisher,
                    Product = s.Product,
                    Version = s.Version,
                    Serial = s.Serial,
                    Description = s.Description
                })
                );

                // SoftwareInstalls has no null guard here, unlike SerialNumbers above. Any
                // exception this raises is caught and logged by the catch below.
                var installs = computers.SelectMany
                    (c => c.SoftwareInstalls.Where(w => ContainsPublisher(w.Publisher, publishers)).OrderBy(o => o.Publisher).ThenBy(o => o.Product).Select
                (s => new
                {
                    ComputerName = c.Name,
                    Publisher = s.Publisher,
                    Product = s.Product,
                    Version = s.Version,
                    InstallDate = s.InstallDate,
                    InstallPath = s.InstallPath
                })
                );

                // The workbook is written when either list has rows. Both sheets are still
                // created, so one of them may be empty.
                if (serials.Any() || installs.Any())
                {
                    var excel = new ExcelHelper(dataFile, "ScanWin", "Publisher Serials And Software Report", "Per-Computer Publisher Serials And Software");
                    // Serial rows carry no discovery name or scan dates, only the computer name
                    // and the serial details.
                    excel.CreateSheet("Serials", "Per-Computer Serial Numbers Report", serials.ToList());
                    excel.CreateSheet("Software", "Per-Computer Software Of Publishers With Serials Report", installs.ToList());
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", "No Data: " + dataFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error saving Publisher Serials And Software report: " + ex.Message);
            }
        }
        #endregion
    }
}
