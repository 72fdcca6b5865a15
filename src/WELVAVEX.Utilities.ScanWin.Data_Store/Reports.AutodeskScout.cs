/*
 * Builds two spreadsheets from the scanned computers. Report_AutodeskScoutReport flattens each
 * computer and its Autodesk-related collections through nine passes, each ordered by FullPath,
 * into AutodeskScoutItem rows tagged by Source. It then sorts the rows and writes one sheet with
 * three columns unlocked below their headers. Report_SoftwareLog flattens every computer's
 * software log entries into rows and writes them to an Excel sheet, or to CSV once the row count
 * reaches 1,048,574. Both methods catch every exception, log it at error level and return without
 * rethrowing, so a failed report never stops the caller.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.IO;



namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// The computer list is read many times but never changed. The LINQ queries below are lazy
        /// and run only when their foreach enumerates them. Any exception thrown there or later
        /// ends the method with one logged error, and Save is never reached.
        /// </summary>
        private void Report_AutodeskScoutReport(string baseFileName, List<Computer> _computers, DateTime lastSeenDate)
        {
            try
            {
                var autodeskScoutList = new List<AutodeskScoutItem>();
                var orderData = _computers.OrderBy(o => o.FullPath);
                // Adds one Install Data row per computer whether or not it has any Autodesk data,
                // so the list is empty only when _computers is empty. That is the only way to
                // reach the No Data branch. Query_Date is null for a computer with no successful
                // scan.
                autodeskScoutList.AddRange(orderData.Select(item => new AutodeskScoutItem()
                {
                    PC_Name = item.Name,
                    Domain = item.Domain,
                    Source = "Install Data",
                    Query_Date = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                    User = item.CurrentUser
                }
                    ).ToList());

                // Flattens every application of every computer. This pass has no null or empty
                // filter, so Applications and each application's AutodeskInfo must be non-null; a
                // computer with an empty list simply adds nothing.
                var autodeskProductData = _computers.OrderBy(o => o.FullPath).SelectMany(item => item.Applications, (item, prod) => new
                {
                    item.Name,
                    item.Domain,
                    prod.AutodeskInfo.AutodeskProducts,
                    prod.LicenseReasonCode,
                    prod.LicenseReasonCodeDescription,
                    prod.LicenseBorrowLapsedDate,
                    prod.LicenseExpirationDate,
                    prod.LicenseIssuedTo,
                    prod.LicenseLastReadModTime,
                    prod.LicenseProductKey,
                    prod.LicenseSerialNumber,
                    prod.LogFile,
                    prod.UserName,
                    prod.LicensePath,
                    prod.Version,
                    LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null
                });
                foreach (var application in autodeskProductData)
                {
                    var applicationItem = new AutodeskScoutItem();
                    // Appends " -" to each comma-separated code, so "A,B" becomes "A -,B -". Split
                    // keeps empty entries, so "A," gives "A -, -". Null or empty codes leave the
                    // property null.
                    if (!String.IsNullOrEmpty(application.AutodeskProducts))
                        applicationItem.Autodesk_Product_Code =
                            String.Join(",", application.AutodeskProducts.Split(',').Select(x => x + " -"));

                    applicationItem.PC_Name = application.Name;
                    applicationItem.Domain = application.Domain;
                    applicationItem.Source = "Product Cat";
                    applicationItem.Query_Date = application.LastSuccessfulScan;
                    applicationItem.User = application.UserName;
                    applicationItem.License_Path = application.LicensePath;
                    applicationItem.License_Server = application.LicenseIssuedTo;
                    applicationItem.License_Type = application.LicenseSerialNumber;
                    applicationItem.Product_Version = application.Version;
                    applicationItem.License_Expiration_Date = application.LicenseExpirationDate;
                    applicationItem.Log_File = application.LogFile;
                    autodeskScoutList.Add(applicationItem);
                }

                // Same flattening for service reports, except that computers with a null or empty
                // list are skipped first. Only each report's AutodeskInfo must then be non-null.
                var serviceReportData =
                    _computers.OrderBy(o => o.FullPath)
                        .Where(item => item.ServiceReports != null && item.ServiceReports.Count > 0)
                        .SelectMany(item => item.ServiceReports,
                            (item, sp) =>
                                new
                                {
                                    item.Name,
                                    item.Domain,
                                    sp.AutodeskInfo.AutodeskProducts,
                                    sp.SerialNumber,
                                    sp.ServiceReportType,
                                    ClaimRetailSoldToAccount = sp.ClaimRetailSoldToAccount,
                                    sp.CreationDate,
                                    sp.LogFile,
                                    sp.Version,
                                    LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null
                                });

                foreach (var serviceReport in serviceReportData)
                {
                    var serviceReportItem = new AutodeskScoutItem();
                    if (!String.IsNullOrEmpty(serviceReport.AutodeskProducts))
                        serviceReportItem.Autodesk_Product_Code = String.Join(",", serviceReport.AutodeskProducts.Split(',').Select(x => x + " -"));
                    serviceReportItem.PC_Name = serviceReport.Name;
                    serviceReportItem.Domain = serviceReport.Domain;
                    serviceReportItem.Source = "Service Report";
                    serviceReportItem.Query_Date = serviceReport.LastSuccessfulScan;
                    serviceReportItem.Service_Report_Serial = serviceReport.SerialNumber;
                    serviceReportItem.Service_Report_Type = serviceReport.ServiceReportType;
                    serviceReportItem.Sold_To_Sub_Account_License = serviceReport.ClaimRetailSoldToAccount;
                    serviceReportItem.License_Date = serviceReport.CreationDate;
                    serviceReportItem.Log_File = serviceReport.LogFile;
                    serviceReportItem.Product_Version = serviceReport.Version;
                    autodeskScoutList.Add(serviceReportItem);
                }
                // Product Data pass, filtered the same way as service reports; each row gets
                // AdpUpdateVersion as Updates_Installed.
                var productData =
                    _computers.OrderBy(o => o.FullPath)
                        .Where(item => item.Products != null && item.Products.Count > 0)
                        .SelectMany(item => item.Products, (item, prod) => new
                        {
                            item.Name,
                            item.Domain,
                            prod.AutodeskInfo.AutodeskProducts,
                            prod.AdpUpdate,
                            prod.AdpUpdateVersion,
                            prod.LastInstallTime,
                            prod.LastUpdateTime,
                            prod.ProductLine,
                            prod.UserName,
                            prod.Version,
                            LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null
                        });
                foreach (var product in productData)
                {
                    var productItem = new AutodeskScoutItem();
                    if (!String.IsNullOrEmpty(product.AutodeskProducts))
                        productItem.Autodesk_Product_Code = String.Join(",", product.AutodeskProducts.Split(',').Select(k => k + " -"));
                    productItem.PC_Name = product.Name;
                    productItem.Domain = product.Domain;
                    productItem.Source = "Product Data";
                    productItem.Query_Date = product.LastSuccessfulScan;
                    productItem.User = product.UserName;
                    productItem.Updates_Installed = product.AdpUpdateVersion;
                    productItem.Product_Version = product.Version;
                    // Sets Action and Action_Date only when LastInstallTime has a value. If
                    // formatting throws, the empty catch leaves both unset and the row is still
                    // added below instead of failing the whole report.
                    try
                    {
                        if (product.LastInstallTime.HasValue)
                        {
                            productItem.Action= "Product Installed";
                            productItem.Action_Date = product.LastInstallTime.Value.ToXmlDateTimeString();
                        }
                    }
                    catch { }

                    autodeskScoutList.Add(productItem);
                }

                // Subscription pass; Any() skips computers whose list is null or empty.
                var subscriptionData = _computers.OrderBy(o => o.FullPath)
                    .Where(item => item.AutodeskSubscriptions != null && item.AutodeskSubscriptions.Any())
                    .SelectMany(item => item.AutodeskSubscriptions, (item, sub) => new
                    {
                        item.Name,
                        item.Domain,
                        LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                        sub.DecodedContentType,
                        sub.Serial,
                        sub.Product,
                        sub.Version
                    });
                foreach (var sub in subscriptionData)
                {
                    var subItem = new AutodeskScoutItem();
                    subItem.PC_Name = sub.Name;
                    subItem.Domain = sub.Domain;
                    subItem.Source = "Subscription Data";
                    subItem.Query_Date = sub.LastSuccessfulScan;
                    // Only two content types produce rows. Anything else, including the same name
                    // in a different letter case because == compares ordinally, builds an item
                    // that the isSubscription check then discards.
                    bool isSubscription = false;
                    if (sub.DecodedContentType == "AutodeskSidecar")
                    {
                        // For AutodeskSidecar rows, Serial goes to SideCar_ID and Product to User.
                        subItem.SideCar_ID = sub.Serial;
                        subItem.User = sub.Product;
                        isSubscription = true;
                    }
                    else if (sub.DecodedContentType == "AutodeskOxygen")
                    {
                        // For AutodeskOxygen rows, Serial fills Oxygen_User_Name and Version fills
                        // Oxygen_User_ID, with Product again as User.
                        subItem.Oxygen_User_Name = sub.Serial;
                        subItem.Oxygen_User_ID = sub.Version;
                        subItem.User = sub.Product;
                        isSubscription = true;
                    }
                    if (isSubscription)
                        autodeskScoutList.Add(subItem);
                }

                // Anonymous types compare all their members by value, so Distinct drops repeats of
                // the same Product on the same computer. Blank products are removed after that and
                // never produce rows.
                var licenseServers = _computers.OrderBy(o => o.FullPath)
                    .Where(item => item.AutodeskLicenseServers != null && item.AutodeskLicenseServers.Any())
                    .SelectMany(item => item.AutodeskLicenseServers, (item, server) => new
                    {
                        item.Name,
                        item.Domain,
                        LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                        server.Product
                    })
                    .Distinct()
                    .Where(item => !string.IsNullOrWhiteSpace(item.Product));
                foreach (var server in licenseServers)
                {
                    var serverItem = new AutodeskScoutItem();
                    serverItem.PC_Name = server.Name;
                    serverItem.Domain = server.Domain;
                    serverItem.Source = "Network License Server";
                    serverItem.Query_Date = server.LastSuccessfulScan;
                    serverItem.ADSKFLEX_License_File = server.Product;
                    autodeskScoutList.Add(serverItem);
                }

                // Plugin pass. Entries with a blank Version are dropped first, then Distinct
                // compares all twelve projected members, so two entries count as duplicates only
                // when every one of them matches.
                var pluginData = _computers.OrderBy(o => o.FullPath).Where(item => (item.AutodeskPlugins != null) && item.AutodeskPlugins.Count > 0).SelectMany(item => item.AutodeskPlugins, (item, plugin) => new
                        {
                            item.Name,
                            item.Domain,
                            plugin.AutodeskInfo.AutodeskProducts,
                            plugin.Version,
                            LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                            plugin.Product,
                            plugin.Revision,
                            plugin.ProductVersion,
                            plugin.VersionBuild,
                            plugin.CreationDate,
                            plugin.LogFile,
                            plugin.LastUpdated,
                        }).Where(item => !string.IsNullOrWhiteSpace(item.Version))
                    .Distinct();

                // pluginData is a lazy query, so Any() runs it once and the foreach runs it again.
                // With no plugins the block is skipped, just as an empty foreach would be.
                if (pluginData.Any()) {
                    foreach (var item in pluginData)
                    {
                        var pluginItem = new AutodeskScoutItem();
                        if (!String.IsNullOrEmpty(item.AutodeskProducts))
                                pluginItem.Autodesk_Product_Code = String.Join(",", item.AutodeskProducts.Split(',').Select(k => k + " -"));

                        pluginItem.PC_Name = item.Name;
                        pluginItem.Domain = item.Domain;
                        pluginItem.Source = "Plugin";
                        pluginItem.Query_Date = item.LastSuccessfulScan;
                        pluginItem.Product_Name = item.Product;
                        // The plugin's Version becomes Updates_Installed and its ProductVersion
                        // becomes Product_Version; CreationDate is written as License_Date.
                        pluginItem.Updates_Installed = item.Version;
                        pluginItem.Product_Version = item.ProductVersion;
                        pluginItem.Log_File = item.LogFile;
                        pluginItem.License_Date = item.CreationDate;
                        pluginItem.Last_Updated = item.LastUpdated;

                        autodeskScoutList.Add(pluginItem);
                    }
                }

                // ADLM pass: only entries with a non-blank Serial become rows.
                var adlmData = _computers.OrderBy(o => o.FullPath)
                    .Where(item => item.AdlmData != null && item.AdlmData.Any())
                    .SelectMany(item => item.AdlmData, (item, adlm) => new
                    {
                        item.Name,
                        item.Domain,
                        LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                        adlm.Serial,
                        adlm.Product,
                        adlm.Version,
                        adlm.Description
                    })
                    .Where(item => !string.IsNullOrWhiteSpace(item.Serial));
                foreach (var adlm in adlmData)
                {
                    var adlmItem = new AutodeskScoutItem();
                    adlmItem.PC_Name = adlm.Name;
                    adlmItem.Domain = adlm.Domain;
                    adlmItem.Source = "ADLM Data";
                    adlmItem.Query_Date = adlm.LastSuccessfulScan;
                    // The same serial goes into both ADLM_Data and Serial_Number.
                    adlmItem.ADLM_Data = adlm.Serial;
                    adlmItem.Serial_Number = adlm.Serial;
                    adlmItem.Autodesk_Products = adlm.Product;
                    adlmItem.Version = adlm.Version;
                    // The ADLM Description is stored as the Action_Date of a row whose Action is
                    // fixed to "Activation Request".
                    adlmItem.Action_Date = adlm.Description;
                    adlmItem.Action = "Activation Request";
                    autodeskScoutList.Add(adlmItem);
                }

                // Last Used pass; Any() skips null or empty lists and no other filter applies.
                var lastUsedData = _computers.OrderBy(o => o.FullPath)
                    .Where(item => item.AutodeskLastUsed != null && item.AutodeskLastUsed.Any())
                    .SelectMany(item => item.AutodeskLastUsed, (item, used) => new
                    {
                        item.Name,
                        item.Domain,
                        LastSuccessfulScan = item.LastSuccessfulScan.HasValue ? item.LastSuccessfulScan.Value.ToXmlDateTimeString() : null,
                        used.Product,
                        used.LastUsed,
                        used.FileExists,
                        used.Version,
                        used.FullPath
                    });
                foreach (var used in lastUsedData)
                {
                    var usedItem = new AutodeskScoutItem();
                    usedItem.PC_Name = used.Name;
                    usedItem.Domain = used.Domain;
                    usedItem.Source = "Last Used";
                    usedItem.Query_Date = used.LastSuccessfulScan;
                    usedItem.Autodesk_Products = used.Product;
                    usedItem.Version = used.Version;
                    usedItem.Action_Date = used.LastUsed.ToXmlDateTimeString();
                    usedItem.Action = "Last Used";
                    // Scan_Successful records whether the used file exists, and
                    // Installation_Location records its full path.
                    usedItem.Scan_Successful = used.FileExists;
                    usedItem.Installation_Location = used.FullPath;
                    autodeskScoutList.Add(usedItem);
                }

                // The file always goes beside baseFileName under a fixed name, so a base of
                // "out/scan" gives "out/AutodeskProducts.xlsx". Repeated runs to the same folder
                // use the same name.
                string autodeskScoutFileName = Path.Combine(Path.GetDirectoryName(baseFileName),
                    "AutodeskProducts.xlsx");

                if (autodeskScoutList.Any())
                {
                    var password = EncryptionHelper.DecryptString(string.Empty);
                    var excel = new ExcelHelper(autodeskScoutFileName, "ScanWin", "Autodesk Scout",
                        "Autodesk Scout Report");
                    // Sorts by User, then Source, then Query_Date using the default string order,
                    // which puts null first. Rows with no user (Service Report, Network License
                    // Server, Plugin, ADLM Data and Last Used) therefore lead the sheet. Because
                    // OrderBy is stable, rows equal on all three keys keep the per-pass FullPath
                    // order.
                    excel.CreateSheet("AutodeskProducts",
                        autodeskScoutList.OrderBy(x => x.User).ThenBy(x => x.Source).ThenBy(x => x.Query_Date).ToList(), password);
                    password = null;
                    // Unlocks columns 22 to 24 so their cells can be edited, then locks the header
                    // cells V1, W1 and X1 (the same three columns by letter) so the headings stay
                    // fixed. These calls come after CreateSheet because they address by name the
                    // sheet it creates.
                    excel.UnlockColumn("AutodeskProducts", 22);
                    excel.UnlockColumn("AutodeskProducts", 23);
                    excel.UnlockColumn("AutodeskProducts", 24);

                    excel.LockCell("AutodeskProducts", "V1");
                    excel.LockCell("AutodeskProducts", "W1");
                    excel.LockCell("AutodeskProducts", "X1");

                    // The workbook is written only after the column settings are applied, so the
                    // saved file includes them; the success message is logged only after Save
                    // returns.
                    excel.Save();
                    this._logger.LogMessage(LogTo.ETW, MessageLevel.Information, "WMI_Inventory",
                        "Saving Report: " + autodeskScoutFileName);
                }
                else
                {
                    _logger.LogMessage(LogTo.ETW, MessageLevel.Warning ,"WMI_Inventory", "No Data: "+autodeskScoutFileName);
                }
            }
            catch (Exception exp)
            {
                this._logger.LogMessage(LogTo.ETW, MessageLevel.Error, "WMI_Inventory",
                        "Error saving Autodesk Scout report: " + exp.Message);
            }
        }

        /// <summary>
        /// Writes one row per software log entry. Computers are ordered by Name, and within each
        /// computer entries come newest first, then by Publisher and Product. SoftwareLogs and
        /// Hardware are read without null checks, so each computer must have both; otherwise the
        /// exception is caught and logged and no report is written.
        /// </summary>
        private void Report_SoftwareLog(string baseFileName, List<Computer> _computers)
        {
            try
            {
                // The output name is added to the end of baseFileName rather than replacing its
                // extension, so "out/scan" gives "out/scan-Report-SoftwareLog.xlsx".
                var softwareLogFileName = baseFileName+"-Report-SoftwareLog.xlsx";
                // Logged before any data is read, so this message appears even when a No Data
                // warning or an error follows.
                _logger.LogMessage(LogTo.ETW, MessageLevel.Information, "WMI_Inventory", "Saving Report: " + softwareLogFileName);

                // Last_CCH takes the computer's Hardware.LastSeenDate. Last_Successful_Scan and
                // Has_Recent_Successful_Scan are copied onto every row, so all entries from one
                // computer repeat the same values.
                var slogData = _computers.OrderBy(o => o.Name).SelectMany(c => c.SoftwareLogs.OrderByDescending(o=>o.Date).ThenBy(o=>o.Publisher)
                 .ThenBy(o=>o.Product)
                .Select(s => new
                {
                    PC_Name = c.Name,
                    Date = s.Date,
                    Action = s.Action,
                    Publisher = s.Publisher,
                    Product = s.Product,
                    Version = s.Version,
                    User = s.User,
                    Last_CCH = c.Hardware.LastSeenDate,
                    Last_Successful_Scan=c.LastSuccessfulScan,
                    Has_Recent_Successful_Scan=c.HasRecentSuccessfulScan
                }));

                // slogData is lazy: Any(), Count() and the final export each enumerate the whole
                // query again.
                if (slogData.Any())
                {
                    // At 1,048,574 rows or more the data goes to CSV instead of Excel; 1,048,573
                    // rows still produce a workbook.
                    if (slogData.Count() >= 1048574)
                    {
                        // ChangeExtension swaps only the final .xlsx, giving
                        // "out/scan-Report-SoftwareLog.csv", while the earlier Saving Report
                        // message still names the .xlsx file.
                        softwareLogFileName = System.IO.Path.ChangeExtension(softwareLogFileName, "csv");
                        FileHelpers.ExportAsCSV(softwareLogFileName, slogData);
                    }
                    else
                    {
                        var excel = new ExcelHelper(softwareLogFileName, "ScanWin",
                            "Software Log Report",
                            "Software Installs and Uninstalls");
                        // This CreateSheet overload also takes a title, and the anonymous rows are
                        // turned into a list before they are passed in.
                        excel.CreateSheet("Software Log", "Software Installs and Uninstalls", slogData.ToList());
                        excel.Save();
                    }
                }
                else
                {
                    // The warning names the .xlsx file even though nothing was written.
                    _logger.LogMessage(LogTo.ETW, MessageLevel.Warning, "WMI_Inventory", "No Data: " + softwareLogFileName);
                }
            }
            catch (Exception exp)
            {
                this._logger.LogMessage(LogTo.ETW, MessageLevel.Error, "WMI_Inventory", "Error saving Software Uninstalls report: " + exp.Message);
            }
        }
    }
}
