/*
 * Builds the license borrowing workbook and supplies small private helpers to the other parts of
 * the Reports class. The borrowing report collects three separate row lists from the computers. It
 * writes one workbook with a sheet per list only when at least one list has rows, and logs a
 * warning otherwise. The helpers join decoded contents, map product names to metric strings,
 * gather distinct publishers from _datastore.Computers rather than from a passed-in list, and
 * return the first non-empty value. Every message goes through the shared _logger field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// The output name is baseFileName with a fixed suffix appended, so a base of "out\scan"
        /// gives "out\scan-License Borrowing.xlsx". A failure at any step is logged and the method
        /// returns normally, so the caller carries on with its next report.
        /// </summary>
        private void Report_LicenseBorrowing(string baseFileName,
            List<Computer> _computers)
        {
            try
            {
                var outputFileName = baseFileName + "-License Borrowing.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", $"Saving Report: {outputFileName}");
                // These two Where calls are lazy. Their predicates only run when the ToList calls
                // below enumerate them.
                var clientsWithLicenseBorrowing = _computers.Where(w => w.HasSiemensClientLicenseBorrowing());
                var servers = _computers.Where(w => w.HasSiemensServerLicenseBorrowing());
                // Gives one row per registry key whose Name equals "License Borrow" (ordinal,
                // case-sensitive), so a computer with two such keys gives two rows. Rows are
                // ordered by computer Name.
                var clientBorrowing = clientsWithLicenseBorrowing
                    .OrderBy(o => o.Name)
                    .SelectMany(
                        c => c.RegistryKeys.Where(w => w.Name.Equals("License Borrow"))
                            .Select(s => new {c.Name, s.Value}))
                    .ToList();
                // Drills from each server's files with the exact description to their decoded
                // contents of the exact type, and keeps computer name, version and product per
                // match.
                var serverBorrowed = servers
                    .OrderBy(o => o.Name)
                    .SelectMany(
                        c => c.Files.Where(w => w.Description.Equals("Get LMUTIL"))
                            .SelectMany(f => f.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL"))
                                .Select(s => new {c.Name, s.Version, s.Product}))).ToList();
                // Scans every computer with files, not only those flagged for borrowing. Each
                // uppercase "T" in Description becomes a space, so "aTb" reads "a b". A null
                // Description stays null because of the ?. operator.
                var clientMentions = _computers
                    .Where(w => w.HasFiles)
                    .SelectMany(c => c.Files.Where(w => w.Description.Equals("FlexLM Log File"))
                        .SelectMany(f => f.DecodedContents.Where(w => w.Type.Equals("FlexLMLogMention"))
                            .Select(s => new {c.Name, Description = s.Description?.Replace("T", " "), s.Serial, s.Product})))
                    .ToList();
                // If only one list has rows, all three sheets are still created, and the other two
                // are empty.
                if (clientBorrowing.Any() || serverBorrowed.Any() || clientMentions.Any())
                {
                    var excel = new ExcelHelper(outputFileName, "ScanWin", "License Borrowing Report",
                        "License Borrowing Details");
                    excel.CreateSheet("Server Borrowed", "Server Licenses Borrowed", serverBorrowed);
                    excel.CreateSheet("Client Borrowing", "Client License Borrowing",
                        clientBorrowing);
                    excel.CreateSheet("Client Mentions", "Client Mentions In License Server Log",
                        clientMentions);
                    excel.Save(null);
                }
                else
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory",
                        $"No Data: {outputFileName}");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack, and nothing is rethrown.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory",
                    $"License borrowing report: {ex.Message}");
            }
        }

        /// <summary>
        /// Joins each item's ToString with ";" between items and none at the ends. Items a, b and c
        /// give "a;b;c", one item gives just that item, and an empty list gives an empty string.
        /// The counter only tells the first item from the rest.
        /// </summary>
        private string GetFileDecodedContentsAsString(List<FileDecodedContents> fileDecodedContents)
        {
            var contents = new StringBuilder();
            var counter = 0;
            foreach (var fdc in fileDecodedContents)
            {
                if (counter > 0)
                {
                    contents.Append(";" + fdc);
                }
                else
                {
                    contents.Append(fdc);    
                }
                
                counter++;
            }

            return contents.ToString();
        }

        private string GetSqlMetricFromProductName(string product)
        {
            // Matches "core" anywhere in the name, ignoring case, so "Enterprise Core" and "SCORE"
            // both map to the metric string. Any other name yields null, and a null product throws
            // on Contains.
            if(product.Contains("core", StringComparison.InvariantCultureIgnoreCase)) return "Microsoft - 2-Core (Physical)";
            
            return null;
        }

        private string GetOsMetricFromProductName(string product)
        {
            // The year test is case-sensitive but the "Server" test ignores case, and the first
            // matching rule wins. "Windows Server 2012 R2" gives the 2-Proc string, "Windows 10"
            // gives null, and a name holding both 2012 and 2016 takes the first branch.
            if(product.Contains("2008") || product.Contains("2012")) if(product.Contains("Server", StringComparison.InvariantCultureIgnoreCase)) return "Microsoft - 2-Proc";
            if(product.Contains("2016") || product.Contains("2019")) if(product.Contains("Server", StringComparison.InvariantCultureIgnoreCase)) return "Microsoft - 2-Core (OS)";
            
            return null;
        }

        private List<string> GetPublishersFromSerialNumbers()
        {
            var computers = _datastore.Computers;
            var publishers = new List<string>();

            // Projecting to an anonymous type lets Distinct compare by Publisher value. LINQ to
            // Objects keeps first occurrences, so the order follows computer Name and then
            // Publisher within each computer. A null Publisher can appear once.
            var uniquePublishers = computers
                .Where(w => w.SerialNumbers != null && w.SerialNumbers.Any())
                .OrderBy(o => o.Name)
                .SelectMany(c => c.SerialNumbers.OrderBy(o => o.Publisher).ThenBy(o => o.Description)
                    .Select(s => new { s.Publisher })).Distinct();

            foreach (var u in uniquePublishers)
            {
                publishers.Add(u.Publisher);
            }

            return publishers;
        }

        private bool ContainsPublisher(string value, IEnumerable<string> publishers)
        {
            var pubList = publishers.Distinct();
            foreach (var p in pubList)
            {
                // Tests whether any publisher contains value, not the reverse, ignoring case. For
                // example, "soft" matches the publisher "SoftCo". A null entry in the list would
                // throw here.
                if (p.Contains(value, StringComparison.InvariantCultureIgnoreCase)) return true;
            }

            return false;
        }

        private string Coalesce(params string[] stringList)
        {
            // Whitespace counts as a value: Coalesce(null, "", " ", "x") returns " ". The result
            // is never null.
            if (stringList == null || !stringList.Any()) return string.Empty;
            foreach (var str in stringList)
            {
                if (!string.IsNullOrEmpty(str))
                    return str;
            }

            return string.Empty;
        }

        private DateTime? Coalesce(params DateTime?[] datetimeList)
        {
            // Returns the first element that has a value, so Coalesce(null, d1, d2) returns d1. An
            // empty or null argument array, or one with no values, gives null.
            if (datetimeList == null || !datetimeList.Any()) return null;
            foreach (var dt in datetimeList)
            {
                if (dt.HasValue)
                    return dt;
            }

            return null;
        }
    }
}
