/*
 * Runs the command-line tool. With a source folder and an output folder as arguments, it sets up
 * console logging and imports the folder into the shared DataStore.Instance. It then saves that
 * store and writes the reports and collected files under the output folder. The steps run in a
 * fixed order: import, save, report, then a final log flush.
 */
using System;
using System.IO;
using Serilog;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace WELVAVEX.Utilities.ScanWin
{
    /// <summary>
    ///     The ScanWin data store program: imports the data store files of a folder, saves the data store
    ///     and writes the reports and the collected files.
    /// </summary>
    public static class Program
    {
        /// <summary>
        ///     The version of the program, written into the audit data.
        /// </summary>
        public static readonly string VERSION = typeof(Program).Assembly.GetName().Version.ToString();

        public static void Main(string[] args)
        {
            // With fewer than two arguments the tool prints usage and returns before a logger is
            // created. Arguments after the second are ignored.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ScanWin <folder of data store .xml files> <output folder>");
                return;
            }

            // Verbose is the lowest Serilog level, so every log event reaches the console.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Console().CreateLogger();

            new Importer().ImportFromFolder(args[0]);
            DataStore.Instance.SaveDataStore();

            var reports = new Reports();
            // The report folder is named after the domain of the user running the tool and the
            // local date. For example, domain CORP gives a folder such as CORP_yyyy-MM-dd with the
            // date filled in.
            reports.SaveReports(Path.Combine(args[1], $"{Environment.UserDomainName}_{DateTime.Now:yyyy-MM-dd}"));
            reports.SaveCollectedFiles(Path.Combine(args[1], "CollectedFiles"));

            // Flushes any buffered log events before the process exits.
            Log.CloseAndFlush();
        }
    }
}
