/*
 * Writes the scan results held in the data store to disk. Collected file contents go out as plain
 * files in a Domain\Computer folder tree, and a set of XML reports is named from one base file
 * name plus a suffix. SaveReports first builds the full audit object, then derives the scout,
 * files-collected, publishers-found, combined scout, ADLM and software-usage reports from it or
 * from the live Computers list. It finishes by calling SaveExcelReports. Most Autodesk rows are
 * limited to computers seen in the last 90 days. collectFiles pads each computer's file list with
 * SSI and ADLM log placeholders for the audit output.
 */
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Xml;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Utilities.ScanWin.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store {

    public partial class Reports : IReports {
        #region Private Properties

        /// <summary>
        /// Reads the data store's list on every access, so each report sees whatever the store
        /// currently holds.
        /// </summary>
        private List<Computer> Computers => _datastore.Computers;

        /// <summary>
        /// Recomputed on every access: each read reruns GetSoftwareInstalledReport and
        /// GetSoftwareSerialReport over all computers and builds a new list. SaveReports reads it
        /// twice.
        /// </summary>
        private List<AutodeskScoutItem> AutodeskScoutItems => GetSoftwareInstalledReport(Computers).Concat(GetSoftwareSerialReport(Computers)).ToList();

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Save all the collected files to the folder path specified.
        /// </summary>
        public void SaveCollectedFiles(string path) {
            // The root folder is created up front; each per-computer subfolder is created later,
            // just before its first write.
            _ = Directory.CreateDirectory(path);

            string fileName;
            string outpath;
            int i;

            // Only files flagged FileCollected are written. A failure on one file is logged, and
            // the loop carries on with the next file.
            foreach (Computer c in Computers) {
                foreach (FileInformation f in c.Files.Where(x => x.FileCollected == true)) {
                    try {
                        // The suffix counter restarts at 1 for every file.
                        i = 1;

                        // get the filename from the filename and content
                        fileName = string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(f.FileName)) ? Path.GetRandomFileName() : Path.GetFileNameWithoutExtension(f.FileName);

                        // The extension is taken without its dot, or txt when there is none, so
                        // README becomes README.txt. A name that is only an extension, such as
                        // .lic, gets a random base name and keeps lic.
                        fileName += "." + (string.IsNullOrWhiteSpace(Path.GetExtension(f.FileName)) ? "txt" : Path.GetExtension(f.FileName).Replace(".", ""));

                        // create the path
                        // folder structure is Domain\Computer\Filename
                        outpath = Path.Combine(path, c.Hardware.Domain ?? "WORKGROUP", c.Name + (!string.IsNullOrWhiteSpace(c.Hardware.ConnectedIpAddress) ? $"-v4_{c.Hardware.ConnectedIpAddress}" : string.Empty), fileName);

                        // check if the file exists and add a number if needed to generate unique name
                        while (File.Exists(outpath) && f.Content != File.ReadAllText(outpath)) {
                            // While a file of that name exists with different content, a counter
                            // goes before the extension of the original name: data.txt becomes
                            // data-1.txt, then data-2.txt, never data-1-2.txt. If an existing file
                            // already holds the same content, the loop stops and that file is
                            // rewritten with identical text, so repeated saves don't pile up
                            // copies.
                            outpath = Path.Combine(Path.GetDirectoryName(outpath), Path.GetFileNameWithoutExtension(fileName) + $"-{i++}" + Path.GetExtension(fileName));
                        }

                        // The folder is Domain (WORKGROUP when null) then the computer name, with
                        // a -v4_ suffix carrying ConnectedIpAddress when one is known. It is
                        // created only once the unique name is settled.
                        _ = Directory.CreateDirectory(Path.GetDirectoryName(outpath));

                        File.WriteAllText(outpath, f.Content);
                    } catch (Exception ex) {
                        // Logs through the static Serilog logger rather than _logger.
                        Log.Error(ex, "Error occurred saving computer collected file.");
                    }
                }
            }
        }

        /// <summary>
        /// Save the various reports XML to the path specified.
        /// </summary>
        /// <param name="baseFileName">The base file name should be DOMAIN_YYYY-MM-DD and will be appended with the type and .xml</param>
        public void SaveReports(string baseFileName) {
            // Every output is baseFileName plus _suffix.xml, so a base of out\DOMAIN gives
            // out\DOMAIN_audit.xml, out\DOMAIN_autodesk_scout.xml and so on. baseFileName needs a
            // folder part, because CreateDirectory is given the result of GetDirectoryName.
            string fileName;
            string path = Path.GetDirectoryName(baseFileName);
            string filePattern = baseFileName + "_{0}.xml";

            _ = Directory.CreateDirectory(path);

            // Built first because the files-collected and publishers-found reports below read
            // their computers back out of this object rather than from Computers.
            AuditData auditData = new AuditData(Program.VERSION);

            // Computers are ordered by domain, name, then connected IP. Files is filled through
            // collectFiles, so each computer also carries the SSI and ADLM placeholder entries.
            auditData.AdskScanWin.Computers.AddRange(from c in Computers
                                                     orderby c.Hardware.Domain, c.Name, c.Hardware.ConnectedIpAddress
                                                     select new ScanWinComputer() {
                                                         Name = c.Name,
                                                         Domain = c.Hardware.Domain,
                                                         Workgroup = c.Hardware.Workgroup,
                                                         EnvironmentVariables = c.EnvironmentVariables,
                                                         Errors = c.Errors,
                                                         HasSuccessfulScan = c.HasSuccessfulScan,
                                                         LastSuccessfulScan = c.LastSuccessfulScan,
                                                         ScanStart = c.ScanStart,
                                                         ScanEnd = c.ScanEnd,
                                                         SoftwareLastUsed = c.SoftwareLastUsed,
                                                         SoftwareLogs = c.SoftwareLogs,
                                                         Status = c.Status,
                                                         Hardware = c.Hardware,
                                                         RegistryKeys = c.RegistryKeys,
                                                         Files = collectFiles(c)
                                                     });

            AuditDataWriter writer = new AuditDataWriter(auditData);

            // The audit file is always written, even when there are no computers.
            writer.WriteToXml(string.Format(filePattern, "audit"));

            // create the autodesk_scout report
            ScoutXmlSerializer scout = new ScoutXmlSerializer();

            // generateAutodeskScoutObjects is a local function declared further down. It yields
            // one Error row per recorded error for every computer, with no 90-day filter, followed
            // by the AutodeskScoutItems list.
            scout.AddRange(generateAutodeskScoutObjects());
            scout.WriteToXml(string.Format(filePattern, "autodesk_scout"));

            // create the files found, but not collected report
            FileCollectedXmlSerializer filesCollected = new FileCollectedXmlSerializer();

            // Lists only files whose FileCollected is false, read from the audit computers built
            // above. Rows are sorted by domain, IP and computer name, then content, version and
            // publisher.
            filesCollected.AddRange(from c in auditData.AdskScanWin.Computers
                                    from f in c.Files.Where(w => w.FileCollected == false)
                                    orderby c.Hardware.Domain, c.Hardware.ConnectedIpAddress, c.Name, f.Content, f.Version, f.Publisher
                                    select new FilesCollectedItem() {
                                        Name = c.Name,
                                        Domain = c.Hardware.Domain,
                                        Workgroup = c.Hardware.Workgroup,
                                        ScanEnd = c.ScanEnd.ToXmlDateTimeString(),
                                        FileName = f.FileName,
                                        Version = f.Version,
                                        Size = f.Size,
                                        CreatedDate = f.CreatedDate,
                                        LastWriteDate = f.LastWriteDate,
                                        Publisher = f.Publisher,
                                        Accessed = f.Accessed,
                                    });

            filesCollected.WriteToXml(string.Format(filePattern, "files_collected"));

            // create the publishers found report
            PublisherFoundXmlSerializer publishersFound = new PublisherFoundXmlSerializer();

            // One row per publisher found in each file; a file with no PublishersFound contributes
            // nothing.
            publishersFound.AddRange(from c in auditData.AdskScanWin.Computers
                                     from f in c.Files
                                     from p in f.PublishersFound
                                     orderby c.Hardware.Domain, c.Hardware.ConnectedIpAddress, c.Name, f.Description
                                     select new PublishersFoundItem() {
                                         Name = c.Name,
                                         Domain = c.Hardware.Domain,
                                         Workgroup = c.Hardware.Workgroup,
                                         ScanEnd = c.ScanEnd.ToXmlDateTimeString(),
                                         Description = f.Description,
                                         Files = f.Files,
                                         Publisher = p.Name,
                                         PublishingInformation = p.Information,
                                         NumberOfFiles = p.NumberOfFiles
                                     });

            publishersFound.WriteToXml(string.Format(filePattern, "publishers_found"));

            // Maps one recorded error to an Error row. Query_Date comes from Coalesce over
            // LastSuccessfulScan and ScanStart, and the combined source and message text passes
            // through RemoveExtendedCharacters.
            AutodeskScoutItem autodesk_Scout_Item_mapper(Computer s, Error e)
                            => new AutodeskScoutItem() {
                                PC_Name = s.Name,
                                Domain = s.Hardware.Domain,
                                Source = "Error",
                                Query_Date = Coalesce(s.LastSuccessfulScan, s.ScanStart).ToXmlDateTimeString(),
                                Query_Status = $"{e.Source}: {e.Message}".RemoveExtendedCharacters()
                            };

            IEnumerable<AutodeskScoutItem> autodesk_Scout_Items_mapper(Computer s)
                            => from e in s.Errors
                               select autodesk_Scout_Item_mapper(s, e);

            IEnumerable<AutodeskScoutItem> generateAutodeskScoutObjects()
                            => Computers.SelectMany(autodesk_Scout_Items_mapper).Concat(AutodeskScoutItems);

            // Status row for one computer, carrying the scan outcome, ErrorMessage and
            // virtualisation details. A null WindowsInstallDate leaves that column null.
            AutodeskScoutItem status_Scout_Item_mapper(Computer s)
                            => new AutodeskScoutItem() {
                                PC_Name = s.Name,
                                Domain = s.Hardware.Domain,
                                Source = "Status",
                                Query_Date = Coalesce(s.LastSuccessfulScan, s.ScanStart).ToXmlDateTimeString(),
                                Windows_Installation_Date = s.Hardware.WindowsInstallDate?.ToXmlDateTimeString(),
                                Scan_Successful = s.HasSuccessfulScan,
                                Query_Status = s.ErrorMessage.RemoveExtendedCharacters(),
                                PC_Type = s.Hardware.IsVirtualString,
                                VM_Type = s.Hardware.VirtualisationType
                            };

            // The cutoff is 90 days before the local current time. Only computers whose
            // LastSeenDate is strictly later feed the status, serial, install log, license and
            // environment rows below.
            DateTime dateMinus90 = DateTime.Now.Subtract(new TimeSpan(90, 0, 0, 0));

            // Concatenates, in order: Status rows, the AutodeskScoutItems rows that have a
            // PC_Name, WMI Serial rows, Install Log rows, User License rows, Network License
            // Server rows from decoded files, and Network License Server rows from environment
            // variables. The query is deferred until ToList in the combined writer below, which is
            // also the second read of AutodeskScoutItems.
            IEnumerable<AutodeskScoutItem> autodesk_Scout_Items = (from c in Computers
                                                                   where c.Hardware.LastSeenDate > dateMinus90
                                                                   select status_Scout_Item_mapper(c)).Concat(from s in AutodeskScoutItems
                                                                                                              where s.PC_Name != null
                                                                                                              select s).Concat(from c in Computers
                                                                                                                               where c.Hardware.LastSeenDate > dateMinus90 && c.SerialNumbers?.Count(w => w.PublisherIsAutodesk) > 0
                                                                                                                               from x in c.SerialNumbers.Where(w => w.PublisherIsAutodesk)
                                                                                                                               let s = new AutodeskScoutItem()
                                                                                                                               {
                                                                                                                                   // A serial must pass PublisherIsAutodesk and also
                                                                                                                                   // have a Publisher equal to Autodesk ignoring case,
                                                                                                                                   // or it is dropped. The product name joins publisher
                                                                                                                                   // and product with a space.
                                                                                                                                   PC_Name = c.Name,
                                                                                                                                   Domain = c.Hardware.Domain,
                                                                                                                                   Source = "WMI Serial",
                                                                                                                                   Query_Date = Coalesce(c.LastSuccessfulScan, c.ScanStart).ToXmlDateTimeString(),
                                                                                                                                   WMI_Serial_Product_Name = $"{x.Publisher} {x.Product}",
                                                                                                                                   WMI_Serials = x.Serial,
                                                                                                                                   WMI_Serial_Version = x.Version
                                                                                                                               }
                                                                                                                               where x.Publisher != null && x.Publisher.Equals("Autodesk", StringComparison.InvariantCultureIgnoreCase)
                                                                                                                               where s != null
                                                                                                                               select s).Concat(from c in Computers
                                                                                                                                                where c.Hardware.LastSeenDate > dateMinus90 && c.SoftwareLogs.Count(w => w.Publisher?.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase) == true) > 0
                                                                                                                                                from s in c.SoftwareLogs.Where(w => w.Publisher?.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase) == true).OrderByDescending(o => o.Date).ThenBy(o => o.Publisher).ThenBy(o => o.Product)
                                                                                                                                                select new AutodeskScoutItem() {
                                                                                                                                                    // Install Log rows come from log entries whose
                                                                                                                                                    // Publisher contains Autodesk in any case, newest
                                                                                                                                                    // first per computer. Query_Date here is
                                                                                                                                                    // LastSuccessfulScan alone, without the ScanStart
                                                                                                                                                    // fallback used for Status and Error rows.
                                                                                                                                                    PC_Name = c.Name,
                                                                                                                                                    Domain = c.Hardware.Domain,
                                                                                                                                                    Source = "Install Log",
                                                                                                                                                    Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
                                                                                                                                                    Action_Date = s.Date.ToXmlDateTimeString(),
                                                                                                                                                    Action = s.Action,
                                                                                                                                                    Autodesk_Products = s.Product,
                                                                                                                                                    Version = s.Version,
                                                                                                                                                    User = s.User
                                                                                                                                                }).Concat(from c in Computers
                                                                                                                                                          where c.Hardware.LastSeenDate > dateMinus90 && c.Files.Count(w => w.Publisher?.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase) == true) > 0
                                                                                                                                                          from f in c.Files.Where(w => w.Publisher?.Contains("Autodesk", StringComparison.InvariantCultureIgnoreCase) == true)
                                                                                                                                                          from d in f.DecodedContents.Where(w => string.IsNullOrWhiteSpace(w.Product) == false).OrderBy(o => o.Product)
                                                                                                                                                          select new AutodeskScoutItem() {
                                                                                                                                                              // One row per decoded entry with a non-blank
                                                                                                                                                              // product, taken from files whose publisher contains
                                                                                                                                                              // Autodesk. NL_Type is Standalone only for the
                                                                                                                                                              // AutodeskAdskFlexLicFile type; every other type is
                                                                                                                                                              // reported as NLS (Client).
                                                                                                                                                              PC_Name = c.Name,
                                                                                                                                                              Domain = c.Hardware.Domain,
                                                                                                                                                              Source = "User License",
                                                                                                                                                              Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
                                                                                                                                                              NL_Type = d.DecodedContentType == "AutodeskAdskFlexLicFile" ? "Standalone" : "NLS (Client)",
                                                                                                                                                              File_Type = d.Type,
                                                                                                                                                              File_Path = f.FilePath,
                                                                                                                                                              File_Name = f.FileName,
                                                                                                                                                              File_Size = f.Size.ToString(),
                                                                                                                                                              File_Created_Date = f.CreatedDate.ToXmlDateTimeString(),
                                                                                                                                                              File_Modified_Date = f.LastWriteDate.ToXmlDateTimeString(),
                                                                                                                                                              NL_Product = d.Product,
                                                                                                                                                              NL_Version = d.Version,
                                                                                                                                                              Serial_Search = d.Serial
                                                                                                                                                          }).Concat(from f in (from c in Computers
                                                                                                                                                                               where c.Hardware.LastSeenDate > dateMinus90 && c.Files.Count(w => (w.Description == "Installer Helper" || w.Description == "LICPATH Files") && w.DecodedContents.Count > 0) > 0
                                                                                                                                                                               orderby c.Name
                                                                                                                                                                               from d in c.Files.Where(f => (f.Description == "Installer Helper" || f.Description == "LICPATH Files") && f.DecodedContents.Count > 0)
                                                                                                                                                                               from s in d.DecodedContents.OrderBy(o => o.Product)
                                                                                                                                                                               select new { c.Name, Domain = c.Hardware.Domain, Product = s.Product, LicenseResource = s.DecodedContentType, QueryDate = c.LastSuccessfulScan.ToXmlDateTimeString() })
                                                                                                                                                                    where f.LicenseResource == "AutodeskAdskFlexLicFile" || f.LicenseResource == "AutodeskLICPATH"
                                                                                                                                                                    select new AutodeskScoutItem() {
                                                                                                                                                                        // From Installer Helper and LICPATH Files, only
                                                                                                                                                                        // decoded entries typed AutodeskAdskFlexLicFile or
                                                                                                                                                                        // AutodeskLICPATH are kept. The
                                                                                                                                                                        // ADSKFLEX_License_File column receives that type
                                                                                                                                                                        // string, not a file value.
                                                                                                                                                                        PC_Name = f.Name,
                                                                                                                                                                        Domain = f.Domain,
                                                                                                                                                                        Source = "Network License Server",
                                                                                                                                                                        ADSKFLEX_License_File = f.LicenseResource,
                                                                                                                                                                        Query_Date = f.QueryDate
                                                                                                                                                                    }).Concat(from c in Computers
                                                                                                                                                                              where c.Hardware.LastSeenDate > dateMinus90 && c.HasEnvironmentVariables
                                                                                                                                                                              orderby c.Name
                                                                                                                                                                              from s in c.EnvironmentVariables.Where(f => f.Name.Equals("ADSKFLEX_LICENSE_FILE", StringComparison.InvariantCultureIgnoreCase))
                                                                                                                                                                              select new AutodeskScoutItem() {
                                                                                                                                                                                  // Each ADSKFLEX_LICENSE_FILE variable, matched
                                                                                                                                                                                  // ignoring case, yields a row whose
                                                                                                                                                                                  // ADSKFLEX_License_File is the variable's value.
                                                                                                                                                                                  PC_Name = c.Name,
                                                                                                                                                                                  Domain = c.Hardware.Domain,
                                                                                                                                                                                  Source = "Network License Server",
                                                                                                                                                                                  ADSKFLEX_License_File = s.Value,
                                                                                                                                                                                  Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString()
                                                                                                                                                                              });

            // Distinct drops rows that AutodeskScoutItem's own equality treats as repeats. The
            // list is then written together with the audit computers and version as
            // autodesk_scout.all.
            writer = new AuditDataWriter(new ScanWinData() { Version = auditData.Version, Computers = auditData.AdskScanWin.Computers, AutodeskScoutItems = autodesk_Scout_Items.Distinct().ToList() });
            writer.WriteToXml(string.Format(filePattern, "autodesk_scout.all"));

            // create the ADLM report
            fileName = string.Format(filePattern, "adlm_report");
            AdlmReport adlmReport = new AdlmReport();

            // ADLM rows come from decoded entries of ADLM Data files on recent computers, keeping
            // types that start with AutodeskAdlm. They are sorted by domain, name, product,
            // version, serial, description and type.
            adlmReport.AddRange(from f in (from c in Computers
                                           where c.Hardware.LastSeenDate > dateMinus90 && c.Files.Count(w => w.Description == "ADLM Data" && w.DecodedContents.Count > 0) > 0
                                           orderby c.Name
                                           from f in c.Files.Where(f => f.Description == "ADLM Data" && f.DecodedContents.Count > 0)
                                           from d in f.DecodedContents.OrderBy(o => o.Product)
                                           select new { c.Name, Domain = c.Hardware.Domain, Product = d.Product, Version = d.Version, Serial = d.Serial, Description = d.Description, LicenseResource = d.DecodedContentType, QueryDate = c.LastSuccessfulScan.ToXmlDateTimeString() })
                                where f.LicenseResource.StartsWith("AutodeskAdlm")
                                orderby f.Domain, f.Name, f.Product, f.Version, f.Serial, f.Description, f.LicenseResource
                                select new AdlmEntryItem() {
                                    // SharedOrPortable tests how the upper-cased type ends: LIC
                                    // gives SECURE_STORE, DATA gives NETWORK_LICENSING, anything
                                    // else PORTABLE_LICENSING. For example, AutodeskAdlmData maps
                                    // to NETWORK_LICENSING.
                                    Name = f.Name,
                                    Domain = f.Domain,
                                    Product = f.Product,
                                    Version = f.Version,
                                    Serial = f.Serial,
                                    Description = f.Description,
                                    SharedOrPortable = f.LicenseResource.ToUpper().EndsWith("LIC") ? "SECURE_STORE" : f.LicenseResource.ToUpper().EndsWith("DATA") ? "NETWORK_LICENSING" : "PORTABLE_LICENSING",
                                    QueryDate = f.QueryDate
                                });

            // Unlike the audit and scout files, the ADLM file is written only when it has rows, so
            // a missing file means no matching data.
            if (adlmReport.Items.Count > 0) {
                AuditWriter adlm = new AuditWriter(adlmReport);
                adlm.WriteToXml(fileName);
            }

            // create the software usage report

            // software usage
            fileName = string.Format(filePattern, "software_usage");
            SoftwareUsageXmlSerializer softwareUsageXmlSerializer = new SoftwareUsageXmlSerializer();

            // One row per usage entry on recent computers, ordered by computer, then publisher and
            // product. Action holds the product. FilePath joins folder and file name with nulls
            // treated as empty, so a null folder leaves just the file name.
            softwareUsageXmlSerializer.AddRange(from c in Computers
                                                where c.Hardware.LastSeenDate > dateMinus90 && c.HasSoftwareLastUsed
                                                orderby c.Name
                                                from s in c.SoftwareLastUsed.OrderBy(o => o.Publisher).ThenBy(o => o.Product)
                                                select new SoftwareUsageItem() {
                                                    Name = c.Name,
                                                    Domain = c.Hardware.Domain,
                                                    Action = s.Product,
                                                    Version = s.Version,
                                                    ActionDate = s.LastUsed.ToXmlDateTimeString(),
                                                    FileExists = s.FileExists,
                                                    FilePath = Path.Combine(s.FilePath ?? string.Empty, s.FileName ?? string.Empty),
                                                    QueryDate = c.LastSuccessfulScan.ToXmlDateTimeString()
                                                });

            // As with ADLM, no software_usage file is written when there are no rows.
            if (softwareUsageXmlSerializer.Items.Count > 0) {
                softwareUsageXmlSerializer.WriteToXml(fileName);
            }

            // The Excel reports come last, built from the same base name.
            SaveExcelReports(baseFileName);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Lazy iterator: the mapping runs each time the result is enumerated, not when SaveReports
        /// assigns it. For files a and b with no Get SSI log entry it yields a, SSI.log, SSI.old,
        /// b, adlm.log. With no files it yields SSI.log and SSI.old, both marked File Not Found,
        /// then adlm.log. The adlm.log entry is added whatever the real files are.
        /// </summary>
        private static IEnumerable<ScanWinComputerFile> collectFiles(Computer computer) {
            foreach (FileInformation file in computer.Files) {
                // Contents holds decoded data only for collected files that decoded to something,
                // otherwise null. AccessError prefers AccessError over Error, and blank hex
                // content becomes null.
                yield return new ScanWinComputerFile() {
                    FileName = file.FileName,
                    Description = file.Description,
                    Path = file.FilePath,
                    Contents = file.FileCollected && file.DecodedContents.Count > 0 ? file.DecodedContents : null,
                    AccessError = file.AccessError ?? file.Error,
                    Accessed = file.Accessed,
                    PublishersFound = file.PublishersFound,
                    HexContents = string.IsNullOrWhiteSpace(file.EncodedHexContent) ? null : file.EncodedHexContent,
                    Publisher = file.Publisher,
                    Size = file.Size,
                    CreatedDate = file.CreatedDate,
                    LastWriteDate = file.LastWriteDate
                };

                // The SSI pair goes right after the first real file, and only when no file already
                // has the Get SSI log description. This pair has a null Accessed and no
                // AccessError, unlike the empty-list pair below.
                if (computer.Files.IndexOf(file) == 0 && computer.Files.Where(w => w.Description == "Get SSI log").Count() == 0) {
                    // SSI.log
                    ScanWinComputerFile ssiLog = new ScanWinComputerFile() {
                        FileName = "SSI.log",
                        Description = "Get SSI log",
                        Path = $"%HOME%\\SSI.log",
                        Contents = null,
                        Accessed = null
                    };

                    yield return ssiLog;

                    // SSI.old
                    ScanWinComputerFile ssiOld = new ScanWinComputerFile() {
                        FileName = "SSI.old",
                        Description = "Get SSI log",
                        Path = $"%HOME%\\SSI.old",
                        Contents = null,
                        Accessed = null
                    };

                    yield return ssiOld;
                }
            }

            // With no files the loop never ran, so the SSI pair is added here instead, marked File
            // Not Found.
            if (computer.Files.Count == 0) {
                // SSI.log
                ScanWinComputerFile ssiLog = new ScanWinComputerFile() {
                    FileName = "SSI.log",
                    Description = "Get SSI log",
                    Path = $"%HOME%\\SSI.log",
                    AccessError = "File Not Found",
                    Contents = null
                };

                yield return ssiLog;

                // SSI.old
                ScanWinComputerFile ssiOld = new ScanWinComputerFile() {
                    FileName = "SSI.old",
                    Description = "Get SSI log",
                    Path = $"%HOME%\\SSI.old",
                    AccessError = "File Not Found",
                    Contents = null
                };

                yield return ssiOld;
            }

            // Get ADLM log
            ScanWinComputerFile adlmLog = new ScanWinComputerFile() {
                FileName = "adlm.log",
                Description = "Get ADLM log",
                Path = @"C:\ProgramData\Autodesk\ADLM\Logs\adlm.log",
                AccessError = "File Not Found",
                Contents = null
            };

            yield return adlmLog;
        }

        #endregion Private Methods
    }
}
