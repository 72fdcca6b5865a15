/*
 * Shared fixture for the store tests. The static constructor runs once per process: it points the
 * Options data store at a GUID-named temp root, turns off per-computer stores and removes the root
 * when the process exits. Each instance constructor reuses the DataStore singleton, empties its
 * computers and log and creates a fresh Work folder. Test parallelization is disabled at assembly
 * level because every test shares that singleton and the global Serilog logger. The static helpers
 * build computers and decoded contents and read XML output back, and LogCapture temporarily
 * collects log messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScanWin.Tests
{
    public abstract class StoreTestBase
    {
        /// <summary>
        /// A new GUID per process keeps separate test runs from sharing folders.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "ScanWinTests-" + Guid.NewGuid().ToString("N"));

        static StoreTestBase()
        {
            Options.Instance.AppSetting_DataStorePath = Directory.CreateDirectory(Path.Combine(Root, "store")).FullName;
            Options.Instance.AppSetting_PerComputerDataStore = false;
            // Recursive delete of everything the run wrote, stores and Work folders alike.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
        }

        protected StoreTestBase()
        {
            // The store is loaded only for the first test; later tests reuse the instance and just
            // clear it.
            if (Store.DataStoreInstance == null)
            {
                Store.ReloadDataStore(false);
            }
            // A snapshot copy is passed rather than the live Computers list.
            Store.RemoveComputers(Store.Computers.ToList());
            Store.Log.Clear();
            Work = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        protected static DataStore Store => DataStore.Instance;

        protected string Work { get; }

        /// <summary>
        /// seenDaysAgo shifts every timestamp back, e.g. 100 makes LastSeenDate 100 days ago, and
        /// the scan starts one minute before it finishes; passing domain null leaves no domain.
        /// </summary>
        protected static Computer Pc(string name, string domain = "CORP", string ip = null, int seenDaysAgo = 0)
        {
            var seen = DateTime.Now.AddDays(-seenDaysAgo);
            var computer = new Computer { DiscoveryName = name, NameFromWMI = name, ScanStart = seen.AddMinutes(-1), ScanFinish = seen, LastSuccessfulScan = seen };
            computer.Hardware.Domain = domain;
            computer.Hardware.ConnectedIpAddress = ip;
            computer.Hardware.LastSeenDate = seen;
            return computer;
        }

        protected static void WriteXml<T>(string path, T value)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
        }

        protected static void WriteMd5(string path, bool correct)
        {
            // With correct false the encrypted text "0" is written in place of the file's MD5,
            // giving a sidecar that does not match.
            File.WriteAllText(path + ".md5", EncryptionHelper.EncryptString(correct ? FileHelpers.CalculateFileMd5(path) : "0"));
        }

        protected static List<XElement> Rows(string file, string element)
        {
            return XDocument.Load(file).Descendants(element).ToList();
        }

        protected static string Fields(XElement row, params string[] names)
        {
            // A missing element gives null, which string.Join writes as empty, e.g. A="x" with no
            // B gives "x:".
            return string.Join(":", names.Select(n => row.Element(n)?.Value));
        }

        protected static FileDecodedContents Decoded(string type, string product, string serial = null)
        {
            // DecodedContentType and Type get the same value; Version is fixed at "1.0".
            return new FileDecodedContents { DecodedContentType = type, Type = type, Product = product, Version = "1.0", Serial = serial };
        }

        /// <summary>
        /// Fills one error, two installs, a serial, a log entry, the ADSKFLEX_LICENSE_FILE
        /// variable, a last-used item and three files (LICPATH, logs, ADLM), on domain CORP at
        /// 10.0.0.1.
        /// </summary>
        protected static Computer ReportComputer(string name, int seenDaysAgo = 0)
        {
            var computer = Pc(name, "CORP", "10.0.0.1", seenDaysAgo);
            computer.Errors.Add(new Error { Source = "WMI", Message = "Access denied" });
            computer.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Autodesk, Inc.", Product = "AutoCAD 2024" });
            computer.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Acme", Product = "Tool" });
            computer.SerialNumbers.Add(new SerialNumberInfo { Publisher = "Autodesk", Product = "AutoCAD", Serial = "666-1" });
            computer.SoftwareLogs.Add(new SoftwareLogEntry { Publisher = "Autodesk", Product = "Maya", Action = "Install", Date = DateTime.Now });
            computer.EnvironmentVariables.Add(new EnvironmentVariable { Name = "ADSKFLEX_LICENSE_FILE", Value = "27000@lic" });
            computer.SoftwareLastUsed.Add(new LastUsedSoftware { Product = "Revit", FilePath = "C:\\Revit", FileName = "revit.exe", LastUsed = DateTime.Now });
            computer.Files.Add(new FileInformation { FileName = "lic.dat", Description = "LICPATH Files", Publisher = "Autodesk", FileCollected = true, Content = "x", DecodedContents = { Decoded("AutodeskLICPATH", "ACD") } });
            computer.Files.Add(new FileInformation { FileName = "setup.log", Description = "Logs", Publisher = "Acme", Size = 42, CreatedDate = new DateTime(2024, 1, 2, 3, 4, 5), LastWriteDate = new DateTime(2024, 2, 3, 4, 5, 6), PublishersFound = { new PublisherFound { Name = "Acme", Information = "Acme Ltd", NumberOfFiles = 3 } } });
            computer.Files.Add(new FileInformation { FileName = "adlm.xml", Description = "ADLM Data", DecodedContents = { Decoded("AutodeskAdlmLic", "Maya", "123") } });
            return computer;
        }
    }

    /// <summary>
    /// Replaces the global Serilog logger with one writing every event, from Verbose up, into
    /// Messages, and puts the old logger back on Dispose, so it belongs in a using block.
    /// </summary>
    public sealed class LogCapture : ILogEventSink, IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the logger being replaced is
        /// the one saved.
        /// </summary>
        private readonly ILogger _previous = Log.Logger;

        public LogCapture()
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(this).CreateLogger();
        }

        public List<string> Messages { get; } = new List<string>();

        public void Emit(LogEvent logEvent)
        {
            Messages.Add(logEvent.RenderMessage());
        }

        public void Dispose()
        {
            Log.Logger = _previous;
        }
    }
}
