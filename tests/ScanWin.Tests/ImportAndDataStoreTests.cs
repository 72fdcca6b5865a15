/*
 * Checks how Importer folds the store XML files in a folder into the data store, and how DataStore
 * saves, reloads, unloads, matches and prunes its computers. Each test builds its input in Work,
 * runs one operation, then checks Store's computer list, its log, or the files beside
 * Store.DATASTORE: the .md5 checksum, the .bak copy and the .bad file. Store, Work and the helpers
 * are members of StoreTestBase. Problems the store records itself land in Store.Log, while folder
 * and file errors are checked through LogCapture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    public class ImportAndDataStoreTests : StoreTestBase
    {
        /// <summary>
        /// Wraps the computers in the DataStoreModel layout and writes them to Work under fileName.
        /// It returns the full path, which the checksum helper needs and which the import log
        /// messages quote back.
        /// </summary>
        private string WriteStore(string fileName, params Computer[] computers)
        {
            var path = Path.Combine(Work, fileName);
            WriteXml(path, new DataStoreModel { Computers = computers.ToList() });
            return path;
        }

        [Fact]
        public void ImportFromFolder_NewComputer_IsAdded()
        {
            // With true the checksum beside the file matches it, so the import logs nothing.
            // ImportFromFolder_MissingOrWrongMd5_IsLogged passes false to get the mismatch
            // message.
            WriteMd5(WriteStore("a.xml", Pc("PC1")), true);

            new Importer().ImportFromFolder(Work);

            Assert.Equal("PC1", Assert.Single(Store.Computers).Name);
            Assert.Empty(Store.Log);
        }

        /// <summary>
        /// Stored "PC1" and incoming "pc1" are treated as the same computer despite the case. When
        /// the incoming one has no LastSuccessfulScan, the stored object stays and keeps its Dell
        /// hardware. When it has one, the incoming object replaces it, bringing HP hardware.
        /// </summary>
        [Theory]
        [InlineData(false, "Dell")]
        [InlineData(true, "HP")]
        public void ImportFromFolder_ExistingComputer_KeepsScannedHardwareUnlessIncomingScanned(bool incomingScanned, string make)
        {
            var existing = Pc("PC1");
            existing.Hardware.Make = "Dell";
            Store.AddComputer(existing);
            var incoming = Pc("pc1", ip: "10.0.0.9");
            incoming.Hardware.Make = "HP";
            incoming.LastSuccessfulScan = incomingScanned ? DateTime.Now : null;
            incoming.DiscoveryName = "pc1.corp";
            incoming.ErrorMessage = "RPC unavailable";
            WriteStore("a.xml", incoming);

            new Importer().ImportFromFolder(Work);

            var computer = Assert.Single(Store.Computers);
            // True here means the stored object was swapped out, which must happen exactly when
            // the incoming computer was scanned.
            Assert.Equal(incomingScanned, !ReferenceEquals(existing, computer));
            // In both cases the discovery name, error message and connected address come from the
            // import. So an unscanned import still updates them without touching the hardware.
            Assert.Equal($"{make}:pc1.corp:RPC unavailable:10.0.0.9", $"{computer.Hardware.Make}:{computer.DiscoveryName}:{computer.ErrorMessage}:{computer.ConnectedIpAddress}");
        }

        /// <summary>
        /// Without a .md5 file the message is "not present"; with a wrong one it is "does not
        /// match". Either way the single log entry ends with ": " and the imported file's full
        /// path.
        /// </summary>
        [Theory]
        [InlineData(false, "Imported Data Store checksum file is not present")]
        [InlineData(true, "Imported Data Store checksum does not match checksum file")]
        public void ImportFromFolder_MissingOrWrongMd5_IsLogged(bool writeMd5, string message)
        {
            var path = WriteStore("a.xml", Pc("PC1"));
            if (writeMd5)
            {
                WriteMd5(path, false);
            }

            new Importer().ImportFromFolder(Work);

            Assert.Equal($"{message}: {path}", Assert.Single(Store.Log).Message);
        }

        [Fact]
        public void ImportFromFolder_OldFormatAndEmptyFile_ReadsOneAndSkipsTheOther()
        {
            // A bare List<Computer>, without the DataStoreModel wrapper, must still be read. The
            // empty file is skipped with a message naming it, and the import goes on.
            WriteXml(Path.Combine(Work, "old.xml"), new List<Computer> { Pc("OLD") });
            File.WriteAllText(Path.Combine(Work, "empty.xml"), string.Empty);

            using (var log = new LogCapture())
            {
                new Importer().ImportFromFolder(Work);

                Assert.Contains(log.Messages, m => m.Contains("Invalid DataStore (empty.xml): File is empty"));
            }
            Assert.Equal("OLD", Assert.Single(Store.Computers).Name);
        }

        [Fact]
        public void ImportFromFolder_MissingFolder_IsLoggedNotThrown()
        {
            // The folder is never created, so listing it fails. The importer must log the error
            // with the path and return with the store still empty rather than throw.
            var missing = Path.Combine(Work, "missing");

            using (var log = new LogCapture())
            {
                new Importer().ImportFromFolder(missing);

                Assert.Contains(log.Messages, m => m.Contains($"Error importing data stores: Directory not found: {missing}"));
            }
            Assert.Empty(Store.Computers);
        }

        [Fact]
        public void SaveDataStore_WritesXmlEncryptedMd5AndBackup_ReloadReadsItBack()
        {
            Store.AddComputer(Pc("PC1"));
            Store.SaveDataStore();
            Store.AddComputer(Pc("PC2"));
            Store.SaveDataStore();

            var path = Store.DATASTORE;
            // After two saves the .md5 file holds the encrypted MD5 of the store file. The .bak
            // holds only PC1, the content the second save replaced.
            Assert.Equal(FileHelpers.CalculateFileMd5(path), EncryptionHelper.DecryptString(File.ReadAllText(path + ".md5")));
            Assert.Equal(new[] { "PC1" }, Rows(Path.ChangeExtension(path, "bak"), "NameFromWMI").Select(e => e.Value));
            Store.ReloadDataStore(false);
            Assert.Equal(new[] { "PC1", "PC2" }, Store.Computers.Select(c => c.Name));
            Assert.Empty(Store.Log);

            // A directory where the checksum file goes makes writing it fail. The save holding PC3
            // must then leave the store file at PC1 and PC2.
            File.Delete(path + ".md5");
            Directory.CreateDirectory(path + ".md5");
            Store.AddComputer(Pc("PC3"));
            Store.SaveDataStore();
            Assert.Equal(new[] { "PC1", "PC2" }, Rows(path, "NameFromWMI").Select(e => e.Value));
            Directory.Delete(path + ".md5");
            // PC3 is still in memory after the failed save, so once the directory is gone the next
            // save writes all three names and a matching checksum.
            Store.SaveDataStore();
            Assert.Equal(new[] { "PC1", "PC2", "PC3" }, Rows(path, "NameFromWMI").Select(e => e.Value));
            Assert.Equal(FileHelpers.CalculateFileMd5(path), EncryptionHelper.DecryptString(File.ReadAllText(path + ".md5")));
        }

        /// <summary>
        /// Appending a newline changes the file's MD5, so it no longer matches the .md5 file;
        /// deleting that file gives the "not present" message instead. Unlike the import messages
        /// these carry no path, and in both cases PC1 still loads.
        /// </summary>
        [Theory]
        [InlineData(false, "Data Store checksum does not match checksum file.")]
        [InlineData(true, "Data Store checksum file is not present.")]
        public void ReloadDataStore_ChangedFileOrNoMd5_LogsIt(bool deleteMd5, string message)
        {
            Store.AddComputer(Pc("PC1"));
            Store.SaveDataStore();
            File.AppendAllText(Store.DATASTORE, "\n");
            if (deleteMd5)
            {
                File.Delete(Store.DATASTORE + ".md5");
            }

            Store.ReloadDataStore(false);

            Assert.Equal(message, Assert.Single(Store.Log).Message);
            Assert.Equal("PC1", Assert.Single(Store.Computers).Name);
        }

        [Fact]
        public void ReloadDataStore_UnreadableFile_RenamesItBadAndLoadsBackup()
        {
            Store.AddComputer(Pc("PC1"));
            Store.SaveDataStore();
            Store.AddComputer(Pc("PC2"));
            Store.SaveDataStore();
            // Garbage in the store file makes reload keep it, unchanged, under the .bad extension
            // and load the .bak, which holds PC1 from before the second save. No file is left at
            // DATASTORE until the next save.
            File.WriteAllText(Store.DATASTORE, "not xml");

            Store.ReloadDataStore(false);

            Assert.Equal("PC1", Assert.Single(Store.Computers).Name);
            Assert.Equal("not xml", File.ReadAllText(Path.ChangeExtension(Store.DATASTORE, "bad")));
            Assert.False(File.Exists(Store.DATASTORE));

            File.WriteAllText(Store.DATASTORE, "not xml");
            // Activator.CreateInstance with true reaches the non-public constructor, so a fresh
            // DataStore starts against the same garbage file. Its save must then write PC1, the
            // backup's content.
            var started = (DataStore)Activator.CreateInstance(typeof(DataStore), true);
            started.SaveDataStore();
            Assert.Equal(new[] { "PC1" }, Rows(Store.DATASTORE, "NameFromWMI").Select(e => e.Value));
        }

        [Fact]
        public void UnloadDataStore_SavesOnlyWhenChanged()
        {
            // Saving and then deleting the file means any later unload that saves will show up as
            // the file reappearing.
            Store.SaveDataStore();
            File.Delete(Store.DATASTORE);

            // This unload allows saving but nothing has changed since the save. The later one has
            // a change but does not allow saving. Neither may recreate the file.
            Store.UnloadDataStore(true);
            Store.ReloadDataStore(false);
            Store.AddComputer(Pc("PC1"));
            Store.UnloadDataStore(false);
            Assert.False(File.Exists(Store.DATASTORE));

            Store.ReloadDataStore(false);
            Store.AddComputer(Pc("PC1"));
            // With a change and saving allowed, the file is written holding the one computer, and
            // DataStoreInstance is cleared.
            Store.UnloadDataStore(true);
            Assert.Null(Store.DataStoreInstance);
            Assert.Single(Rows(Store.DATASTORE, "Computer"));
        }

        [Theory]
        [InlineData("d1", "PC1", null, "pc1", null, true)]
        [InlineData("PC2", null, null, "pc2", null, true)]
        [InlineData("PC2", "OTHER", null, "pc2", null, false)]
        [InlineData("x", "PC3", "pc3", null, null, true)]
        [InlineData("PC4", null, "pc4", "WMI4", null, true)]
        [InlineData("PC4", "WMI", "pc4", "WMI4", null, false)]
        [InlineData("PC7", "WMI7", "pc7", null, null, true)]
        [InlineData("localhost", null, "LOCALHOST", null, null, true)]
        [InlineData("127.0.0.1", "REAL", "127.0.0.1", null, null, false)]
        [InlineData(null, null, null, null, "10.0.0.1", false)]
        public void GetComputer_ByNamesAndAddress_FollowsMatchingRules(string storedDiscovery, string storedWmi, string discovery, string wmi, string ip, bool matches)
        {
            var stored = new Computer { DiscoveryName = storedDiscovery, NameFromWMI = storedWmi, ConnectedIpAddress = "10.0.0.1" };
            Store.AddComputer(stored);

            Assert.Same(matches ? stored : null, Store.GetComputer(discovery, wmi, ip));
        }

        [Fact]
        public void GetComputer_SameDiscoveryNameOtherAddresses_PicksTheOneAtTheAddress()
        {
            // Two records share a discovery name at different addresses. The queried address
            // decides, even over the second's later scan, and neither record is dropped.
            var first = new Computer { DiscoveryName = "PC6", ConnectedIpAddress = "10.0.0.1", LastSuccessfulScan = DateTime.Now.AddDays(-1) };
            var second = new Computer { DiscoveryName = "PC6", ConnectedIpAddress = "10.0.0.2", LastSuccessfulScan = DateTime.Now };
            Store.Computers.AddRange(new[] { first, second });

            Assert.Same(first, Store.GetComputer("pc6", null, "10.0.0.1"));
            Assert.Equal(2, Store.Computers.Count);
        }

        [Fact]
        public void GetComputer_Duplicates_CollapsesToLatestSuccessfulScan()
        {
            // Both duplicates match "dup". GetComputer returns the one passed seenDaysAgo: 1,
            // removes the other and moves the survivor to the end of the list, hence OTHER before
            // DUP. A null computer gives null.
            var old = Pc("DUP", seenDaysAgo: 5);
            var latest = Pc("DUP", seenDaysAgo: 1);
            Store.Computers.AddRange(new[] { old, latest, Pc("OTHER") });

            Assert.Same(latest, Store.GetComputer(Pc("dup")));
            Assert.Equal(new[] { "OTHER", "DUP" }, Store.Computers.Select(c => c.Name));
            Assert.Null(Store.GetComputer(null));
        }

        [Fact]
        public void AddComputer_MatchingComputer_ReplacesIt()
        {
            // Adding the same object twice leaves one entry. The later "pc1" replaces it and is
            // appended after PC2 rather than taking the old slot.
            var first = Pc("PC1");
            Store.AddComputer(first);
            Store.AddComputer(first);
            Store.AddComputer(Pc("PC2"));
            var replacement = Pc("pc1");

            Store.AddComputer(replacement);

            Assert.Equal(new[] { "PC2", "pc1" }, Store.Computers.Select(c => c.Name));
            Assert.Same(replacement, Store.Computers[1]);
        }

        [Fact]
        public void RemoveComputers_ListedNonScannedAndOld_AreRemoved()
        {
            var listed = Pc("PC1");
            // The two computers with only a discovery name are the ones the non-scanned removal is
            // expected to count.
            Store.Computers.AddRange(new[] { listed, Pc("OLD", seenDaysAgo: 40), Pc("NEW", seenDaysAgo: 20), new Computer { DiscoveryName = "D1" }, new Computer { DiscoveryName = "D2" } });

            Store.RemoveComputers(new[] { listed });

            // Array elements are evaluated left to right, so the removals run in this order. The
            // two bare computers go, a limit of 0 removes nothing, and a 30-day limit removes OLD
            // (passed 40) but keeps NEW (passed 20).
            Assert.Equal(new[] { 2, 0, 1 }, new[] { Store.RemoveNonScannedComputers(), Store.RemoveOldComputers(0), Store.RemoveOldComputers(30) });
            Assert.Equal("NEW", Assert.Single(Store.Computers).Name);
        }

        [Fact]
        public void AddDataStoreLog_Repeat_IsSkipped()
        {
            var time = DateTime.Now;

            // An entry equal in timestamp and message to one already logged is dropped. The one a
            // second later counts as new, so two remain.
            Store.AddDataStoreLog(new DataStoreLogItem { TimeStamp = time, Message = "m" });
            Store.AddDataStoreLog(new DataStoreLogItem { TimeStamp = time, Message = "m" });
            Store.AddDataStoreLog(new DataStoreLogItem { TimeStamp = time.AddSeconds(1), Message = "m" });

            Assert.Equal(2, Store.Log.Count);
            // The path the test store uses must pass ValidateDataStorePath.
            Assert.True(Store.ValidateDataStorePath());
        }
    }
}
