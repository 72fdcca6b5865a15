/*
 * Keeps a single in-memory inventory of scanned computers and its log, persisted as an XML file
 * with an encrypted MD5 checksum beside it. The file's location comes from options: an explicit
 * path, or the program folder, or a shared ScanWin folder under common application data when
 * running from Program Files (x86). Loading runs once in the private constructor and again lazily
 * after an unload; it falls back to an older list-only format, then to a ".bak" copy, renaming an
 * unreadable file to ".bad". Changes set a dirty flag, and saving writes only when it is set,
 * keeping the previous file as ".bak". Lookups match computers by WMI name, discovery name and IP
 * address, and collapse duplicates as a side effect.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
namespace WELVAVEX.Utilities.ScanWin.Data_Store {

    /// <summary>
    /// Exposed through the static Instance property, since the only constructor is private.
    /// </summary>
    public class DataStore : IDataStore
    {
        /// <summary>
        /// Full path of the XML file, filled on first read of DATASTORE and reused after that.
        /// </summary>
        private string _datastorePath;
        /// <summary>
        /// Dirty flag: SaveDataStore writes nothing unless it is true, and clears it only after a
        /// successful write.
        /// </summary>
        private bool _datastoreChanged;
        private IOptions _options;
        /// <summary>
        /// Single shared instance, created lazily by Instance.
        /// </summary>
        private static DataStore _datastore;
        private ILogger _logger;
        /// <summary>
        /// Guards the loaded model; Monitor locks are re-entrant, so methods holding it can call
        /// each other, as GetComputerFromWMI does with RemoveComputers and AddComputer.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Set to null by UnloadDataStore; most computer methods reload it on demand when they find
        /// it null.
        /// </summary>
        private DataStoreModel _dataStoreInstance;


        /// <summary>
        /// Options and logger are taken before LoadDataStore, which needs both to resolve the path
        /// and report progress.
        /// </summary>
        private DataStore()
        {
            _options = Options.Instance;

            _logger = Serilogger.Instance;

            _datastoreChanged = false;

            LoadDataStore();
        }

        public string DataStorePath
        {
            get { return _datastorePath; }
        }

        /// <summary>
        /// The first access builds the store and so reads the file from disk.
        /// </summary>
        public static DataStore Instance
        {
            get
            {
                if (_datastore == null) _datastore = new DataStore();

                return _datastore;
            }
        }

        /// <summary>
        /// Resolves the path once; an empty or null cached value triggers GetDataStorePath.
        /// </summary>
        public string DATASTORE
        {
            get
            {
                if (string.IsNullOrEmpty(_datastorePath))
                {
                    GetDataStorePath();
                }
                return _datastorePath;
            }
        }

        /// <summary>
        /// Example: with the setting "Default" and the program running from Program Files (x86),
        /// the result is the shared ScanWin folder plus "DataStore.xml", or plus "PC01.xml" on
        /// machine PC01 when per-computer stores are on.
        /// </summary>
        private void GetDataStorePath()
        {
            var datastorePath = string.Empty;

            // An empty setting and the word "Default", in any letter case, both select the
            // automatic location.
            if (string.IsNullOrEmpty(_options.AppSetting_DataStorePath) || _options.AppSetting_DataStorePath.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
            {
                var assemblyPath = AssemblyHelper.GetExecutingAssemblyPath();
                var program86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // Under Program Files (x86) the program folder is usually not writable by ordinary
                // users, so data goes to a shared folder instead.
                if (assemblyPath.StartsWith(program86, StringComparison.InvariantCultureIgnoreCase))
                {
                    var scanwinData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "ScanWin");
                    if (!Directory.Exists(scanwinData))
                    {
                        Directory.CreateDirectory(scanwinData);
                    }
                    try
                    {
                        // Grants the built-in Users group full control, inherited by subfolders
                        // and files, so every user can write the store; failure is ignored and the
                        // folder is still used.
                        var folderPermission = new DirectoryInfo(scanwinData);
                        var fileSecurity = folderPermission.GetAccessControl();
                        fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                        folderPermission.SetAccessControl(fileSecurity);
                    }
                    catch
                    {
                        //ignore - can't set these permissions if we are not running as admin
                    }
                    datastorePath = scanwinData;
                }
                else
                {
                    datastorePath = assemblyPath;
                }
            }
            else
            {
                datastorePath = _options.AppSetting_DataStorePath;
            }

            // Per-computer mode names the file after the machine, so several machines can share
            // one folder without overwriting each other's store.
            if (_options.AppSetting_PerComputerDataStore)
            {
                var dataStoreFileName = Environment.MachineName + ".xml";

                _datastorePath = Path.Combine(datastorePath, dataStoreFileName);
            }
            else
            {
                _datastorePath = Path.Combine(datastorePath, "DataStore.xml");
            }
        }

        public DataStoreModel DataStoreInstance
        {
            get { return _dataStoreInstance; }
        }


        public List<Computer> Computers
        {
            get { return DataStoreInstance.Computers; }
        }

        public List<DataStoreLogItem> Log
        {
            get { return DataStoreInstance.Log; }
        }

        /// <summary>
        /// Always starts from a fresh empty model, so a reload drops unsaved changes unless the
        /// caller saved first.
        /// </summary>
        private void LoadDataStore()
        {
            lock (sync)
            {
                _dataStoreInstance = new DataStoreModel();
                if (File.Exists(DATASTORE))
                {
                    try
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Information, "WMI_Inventory", $"Loading Data Store: {DATASTORE}");
                        try
                        {
                            // An XML root that doesn't match the model raises
                            // InvalidOperationException, which the older-format branch below
                            // relies on.
                            _dataStoreInstance = XmlHelper.ReadFromXmlFile<DataStoreModel>(DATASTORE);
                        }
                        catch (InvalidOperationException)
                        {
                            //the file might be the older format - it was a list of computers.
                            _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", $"Error Loading Data Store - attempting to load old format.");
                            // The older format is a bare list of computers with no header, so
                            // creation and update times are set to now.
                            _dataStoreInstance.Computers = XmlHelper.ReadFromXmlFile<List<Computer>>(DATASTORE);
                            _dataStoreInstance.Created = DateTime.Now;
                            _dataStoreInstance.Updated = DateTime.Now;
                        }
                        // The checksum file holds the encrypted MD5 of the XML written by
                        // SaveDataStore.
                        if (File.Exists(DATASTORE + ".md5"))
                        {
                            
                            string md5 = FileHelpers.CalculateFileMd5(DATASTORE);
                            var originalMd5 = File.ReadAllText(DATASTORE + ".md5");
                            try
                            {
                                // If decryption fails, the raw file text is compared, which will
                                // normally not match and so leads to a resave.
                                originalMd5 = EncryptionHelper.DecryptString(originalMd5);
                            }
                            catch
                            {
                                //if we cannot decrypt then just ignore attempting to further ensure file did not change.
                            }
                            // A mismatch means the XML was changed outside SaveDataStore; the
                            // event is logged into the store itself and an immediate save writes a
                            // fresh checksum.
                            if (!string.Equals(md5, originalMd5))
                            {
                                _dataStoreInstance.Log.Add(new DataStoreLogItem
                                {
                                    TimeStamp = DateTime.Now,
                                    Message = $"Data Store checksum does not match checksum file."
                                });
                                _datastoreChanged = true;
                                SaveDataStore();
                            }
                        }
                        else
                        {
                            _dataStoreInstance.Log.Add(new DataStoreLogItem
                            {
                                TimeStamp = DateTime.Now,
                                Message = "Data Store checksum file is not present."
                            });

                        }

                    }
                    catch (Exception e)
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Error loading Data Store: {e.Message}");
                        // Any other failure moves the unreadable file aside as ".bad", so the next
                        // save does not rename it over the good ".bak".
                        if (File.Exists(DATASTORE))
                        {
                            ChangeFileName(DATASTORE, Path.ChangeExtension(DATASTORE, "bad"));
                        }
                        try
                        {
                            // The ".bak" is the file as it stood before the last save; loading
                            // from it marks the store changed so the next save restores the main
                            // file.
                            string tempFileName = Path.ChangeExtension(DATASTORE, "bak");
                            if (File.Exists(tempFileName))
                            {
                                _dataStoreInstance = XmlHelper.ReadFromXmlFile<DataStoreModel>(tempFileName);
                                // If the backup is missing or also unreadable, the empty model
                                // created above stays in use as a new store.
                                _datastoreChanged = true;
                                _logger.LogMessage(LogTo.Console, MessageLevel.Information, "WMI_Inventory", $"Loaded Data Store from backup.");
                            }
                            else
                            {
                                _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", $"Creating new Data Store.");
                            }
                        }
                        catch
                        {
                            _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", $"Creating new Data Store.");
                        }
                    }
                }
                else
                {
                    // No file yet: the empty model is stamped as created now, and nothing is
                    // written until the first change is saved.
                    _dataStoreInstance.Created = DateTime.Now;
                    _logger.LogMessage(LogTo.Both, MessageLevel.Information, "WMI_Inventory", $"Data Store does not exist, creating new Data Store.");
                }
            }
        }

        /// <summary>
        /// Leaves the store empty in memory; the next computer lookup or change reloads it from
        /// disk. Computers and Log read the model directly and do not reload it, so they need a
        /// load first.
        /// </summary>
        public void UnloadDataStore(bool saveIfChanges)
        {
            lock (sync)
            {
                //unload the data store without reloading - of optionally saving first.
                if (_dataStoreInstance != null && saveIfChanges && _datastoreChanged)
                {
                    SaveDataStore();
                }
                _dataStoreInstance = null;
            }
        }

        /// <summary>
        /// Lets a periodic run pick up the file again, saving pending changes first when asked so
        /// they are not lost by the reload.
        /// </summary>
        public void ReloadDataStore(bool saveIfChanges)
        {
            //In case we are running scanwin periodically let's save any changes first.
            if (_dataStoreInstance != null && saveIfChanges && _datastoreChanged)
            {
                SaveDataStore();
            }

            LoadDataStore();
        }

        /// <summary>
        /// Does nothing when the model is unloaded or unchanged.
        /// </summary>
        public void SaveDataStore()
        {
            lock (sync)
            {
                if (_dataStoreInstance != null && _datastoreChanged)
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Information, "WMI_Inventory", $"Saving to Data Store: {DATASTORE}");

                    _dataStoreInstance.Updated = DateTime.Now;

                    try
                    {
                        // The current file becomes ".bak" before the new one is written, so a
                        // failed write can be undone.
                        ChangeFileName(DATASTORE, Path.ChangeExtension(DATASTORE, "bak"));
                        XmlHelper.WriteToXmlFile(DATASTORE, DataStoreInstance, false);

                        string md5 = FileHelpers.CalculateFileMd5(DATASTORE);
                        // The checksum is computed from the bytes just written, so a later load
                        // can tell if the XML was edited since.
                        File.WriteAllText(DATASTORE + ".md5", EncryptionHelper.EncryptString(md5));

                        // Cleared only here, so a failed save keeps the changes pending for the
                        // next attempt.
                        _datastoreChanged = false;
                    }
                    catch (Exception e)
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Error Saving to Data Store: {e.Message}");
                        // Restores the previous file from ".bak"; the dirty flag stays set.
                        ChangeFileName(Path.ChangeExtension(DATASTORE, "bak"), DATASTORE);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any file already at the target name. Errors are logged and swallowed, so
        /// callers go on even when the rename fails.
        /// </summary>
        private void ChangeFileName(string filename, string newFilename)
        {
            try
            {
                // A missing source is not an error; for example, the first save has no file to
                // back up.
                if (!File.Exists(filename)) return;
                if (File.Exists(newFilename))
                {
                    File.Delete(newFilename);
                }
                File.Move(filename, newFilename);
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Error Renaming Data Store file: {e.Message}");
            }
        }

        /// <summary>
        /// Adds a computer, or replaces the stored entry that matches it by the same rules as
        /// GetComputer.
        /// </summary>
        public void AddComputer(Computer computer)
        {
            lock (sync)
            {
                // Set before a possible reload, which would otherwise leave the flag as the load
                // left it.
                _datastoreChanged = true;
                if (_dataStoreInstance == null) LoadDataStore();

                var existing = GetComputer(computer);
                // If the match is this very object, nothing changes; otherwise the old entry is
                // removed so the computer is never listed twice.
                if (existing == null || (!ReferenceEquals(computer, existing)))
                {
                    if (existing != null)
                    {
                        RemoveComputer(existing);
                    }
                    Computers.Add(computer);
                }
            }
        }

        /// <summary>
        /// Removes by List equality, and marks the store changed even when the computer was not in
        /// the list.
        /// </summary>
        public void RemoveComputer(Computer computer)
        {
            lock (sync)
            {
                if (computer == null) return;

                if (_dataStoreInstance == null)
                    LoadDataStore();

                Computers.Remove(computer);
                _datastoreChanged = true;
            }
        }

        /// <summary>
        /// A null sequence is ignored; otherwise the store is marked changed even if nothing
        /// matched.
        /// </summary>
        public void RemoveComputers(IEnumerable<Computer> computers)
        {
            lock (sync)
            {
                if (computers == null) return;
                if (_dataStoreInstance == null)
                    LoadDataStore();
                // Containment is tested with Enumerable.Contains, so the Computer type's own
                // equality decides which entries go.
                Computers.RemoveAll(i => computers.Contains(i));
                _datastoreChanged = true;
            }
        }

        /// <summary>
        /// Returns null for a null argument or an empty store; otherwise delegates to the matching
        /// rules in GetComputerFromWMI.
        /// </summary>
        public Computer GetComputer(Computer computer)
        {
            lock (sync)
            {
                if (computer == null) return null;

                if (_dataStoreInstance == null)
                    LoadDataStore();

                if (!Computers.Any()) return null;


                return GetComputerFromWMI(computer);
            }
        }

        /// <summary>
        /// Get the computer from the data store.
        /// </summary>
        public Computer GetComputer(string nameFromDiscovery, string nameFromWmi, string connectedIpAddress)
        {
            // Builds a probe computer from the three values and runs the normal lookup on it.
            lock (sync)
            {
                // At least one name is needed; an IP address alone never matches.
                if (string.IsNullOrEmpty(nameFromDiscovery) && string.IsNullOrEmpty(nameFromWmi))
                    return null;
                // Either name may be null here; the matching rules choose which comparisons apply.
                var curComputer = new Computer
                {
                    DiscoveryName = nameFromDiscovery,
                    NameFromWMI = nameFromWmi,
                    ConnectedIpAddress = connectedIpAddress
                };

                return GetComputer(curComputer);
            }
        }
        /// <summary>
        /// A Computer object in memory may have been part of a scan, which has more hardware info - but does not have the header info which the datasrore has.
        /// </summary>
        public Computer MergeComputerHeader(Computer fromComputer, Computer toComputer)
        {
            // Copies only error, scan-time, IP and discovery fields, then returns the same target
            // object, which is changed in place.
            toComputer.ErrorOccurred = fromComputer.ErrorOccurred;
            toComputer.ErrorMessage = fromComputer.ErrorMessage;
            toComputer.ScanStart = fromComputer.ScanStart;
            toComputer.ScanFinish = fromComputer.ScanFinish;
            toComputer.ConnectedIpAddress = fromComputer.ConnectedIpAddress;
            toComputer.DiscoveryName = fromComputer.DiscoveryName;
            return toComputer;
        }


        /// <summary>
        /// Tries the rules in order and stops at the first that matches anything, so earlier rules
        /// win over later ones.
        /// </summary>
        private Computer GetComputerFromWMI(Computer computer)
        {
            lock (sync)
            {
                IEnumerable<Computer> existingComputer = null;

                if (_dataStoreInstance == null)
                    LoadDataStore();

                if (!Computers.Any()) return null;

                bool isLocalComputer = (computer.DiscoveryName != null && (computer.DiscoveryName.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) || (computer.DiscoveryName.Equals("127.0.0.1"))));

                //1. WMI NAME MATCHING WMI NAME

                if (!string.IsNullOrEmpty(computer.NameFromWMI))
                {
                    // All name comparisons ignore case, so "PC01" and "pc01" are the same
                    // computer.
                    existingComputer = Computers.Where(w =>
                        (!string.IsNullOrEmpty(w.NameFromWMI) && (w.NameFromWMI.Equals(computer.NameFromWMI, StringComparison.InvariantCultureIgnoreCase))));
                }
                //2. WMI NAME MATCHING DISCOVERY NAME

                if (existingComputer == null || !existingComputer.Any())
                {
                    if (!string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        // Matches a stored entry that was only discovered, never scanned, and
                        // whose discovery name equals the probe's WMI name.
                        existingComputer = Computers.Where(w =>
                            (!string.IsNullOrEmpty(w.DiscoveryName) && string.IsNullOrEmpty(w.NameFromWMI) &&
                             (w.DiscoveryName.Equals(computer.NameFromWMI, StringComparison.InvariantCultureIgnoreCase))));
                    }
                }

                //3. DISCOVERY NAME MATCHING WMI NAME

                if (existingComputer == null || !existingComputer.Any())
                {
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) &&
                        string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        // Used only when the probe has no WMI name: its discovery name is compared
                        // with stored WMI names.
                        existingComputer = Computers.Where(w =>
                            (!string.IsNullOrEmpty(w.NameFromWMI) && (w.NameFromWMI.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase))));
                    }
                }
                //4 DISCOVERY NAME MATCHING DISCOVERY NAME AND NO WMI NAME

                if (existingComputer == null || !existingComputer.Any())
                {
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && !string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        // The probe has both names; a stored entry with the same discovery name
                        // but no WMI name is taken as the same machine before it was scanned.
                        existingComputer = Computers.Where(w =>
                            (!string.IsNullOrEmpty(w.DiscoveryName) && string.IsNullOrEmpty(w.NameFromWMI) && (w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase))));
                    }
                }


                // 6 DISCOVERY NAME MATCHING DISCOVERY NAME AND IP ADDRESS
                if (existingComputer == null || !existingComputer.Any())
                {
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && string.IsNullOrEmpty(computer.NameFromWMI) && !string.IsNullOrEmpty(computer.ConnectedIpAddress) && computer.ConnectedIpAddress != "127.0.0.1")
                    {
                        // Discovery name plus a non-loopback IP must both match; the IP comparison
                        // also matches when both addresses are null.
                        existingComputer = Computers.Where(w =>
                            (!string.IsNullOrEmpty(w.DiscoveryName) && w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase)
                             && string.Equals(w.ConnectedIpAddress, computer.ConnectedIpAddress, StringComparison.InvariantCultureIgnoreCase)));
                    }

                }
                // 7 DISCOVERY NAME MATCHING DISCOVERY NAME AND NO WMI NAME AND NO IP ADDRESS
                if (existingComputer == null || !existingComputer.Any())
                {
                    // Discovery name alone is enough here, except for the local machine, which is
                    // handled by the next rule.
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && string.IsNullOrEmpty(computer.NameFromWMI) && !isLocalComputer)
                    {
                        existingComputer = Computers.Where(w =>
                            (!string.IsNullOrEmpty(w.DiscoveryName) && w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase)));
                    }
                }

                // 8 DISCOVERY NAME LOCALHOST AND NO WMI NAME
                if ((existingComputer == null || !existingComputer.Any()) && !string.IsNullOrEmpty(computer.DiscoveryName) && isLocalComputer && string.IsNullOrEmpty(computer.NameFromWMI))
                {
                    // For the local machine only entries without a WMI name match, so "localhost"
                    // doesn't bind to a stored remote computer.
                    existingComputer = Computers.Where(w =>
                        (!string.IsNullOrEmpty(w.DiscoveryName) && w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrEmpty(w.NameFromWMI)));
                }

                if (existingComputer != null && existingComputer.Any())
                {
                    // Example: two matches scanned on the 3rd and the 5th give the one from the
                    // 5th; the newest successful scan wins.
                    var databaseComputer = existingComputer.OrderByDescending(o => o.LastSuccessfulScan).FirstOrDefault();

                    // Duplicates are collapsed as a side effect of lookup: all matches are removed
                    // and only the chosen one is put back.
                    if (existingComputer.Count() > 1)
                    {
                        RemoveComputers(existingComputer);
                        AddComputer(databaseComputer);
                    }


                    return databaseComputer;
                }

                return null;
            }
        }

        /// <summary>
        /// Remove all computers that have not been scanned successfully.
        /// </summary>
        /// <returns>Total removed items.</returns>
        public int RemoveNonScannedComputers()
        {
            lock (sync)
            {
                if (_dataStoreInstance == null)
                    LoadDataStore();

                // Entries without a WMI name were discovered but never scanned successfully.
                var existingComputers = Computers.Where(w =>
                            (string.IsNullOrEmpty(w.NameFromWMI)));


                // Counts before removing, since the query re-runs over the list each time it is
                // enumerated.
                if (existingComputers != null && existingComputers.Any())
                {
                    var removed = existingComputers.Count();
                    RemoveComputers(existingComputers);
                    return removed;
                }

                return 0;
            }

        }

        /// <summary>
        /// Remove all computers who's last successful scan date is older than the specified number of days.  Value of zero (0) indicates no removal.
        /// </summary>
        /// <param name="days">Older than days</param>
        /// <returns>Total removed items.</returns>
        public int RemoveOldComputers(int days)
        {
            lock (sync)
            {
                // Zero or a negative number of days turns removal off.
                if (days <= 0)
                    return 0;

                if (_dataStoreInstance == null)
                    LoadDataStore();



                // Example: with days = 30, a computer whose last successful scan was 31 days ago
                // is removed and one scanned 29 days ago stays.
                DateTime olderThanDate = DateTime.Now.AddDays((days * -1));
                var existingComputers = Computers.Where(w => w.LastSuccessfulScan < olderThanDate);

                if (existingComputers != null && existingComputers.Any())
                {
                    var removed = existingComputers.Count();
                    RemoveComputers(existingComputers);
                    return removed;
                }

                return 0;
            }

        }

        /// <summary>
        /// Checks only that the folder exists, not the file, using the path cached by the first
        /// DATASTORE read.
        /// </summary>
        public bool ValidateDataStorePath()
        {
            return (Directory.Exists(Path.GetDirectoryName(_datastorePath)));
        }

        public void AddDataStoreLog(DataStoreLogItem logItem)
        {
            // An item with the same timestamp and message as one already logged is skipped, so
            // repeated calls don't duplicate entries.
            var existingItems = DataStoreInstance.Log.Where(w => (w.TimeStamp == logItem.TimeStamp && w.Message == logItem.Message));
            if (existingItems == null || !existingItems.Any())
            {
                DataStoreInstance.Log.Add(logItem);
            }
        }
    }
}
