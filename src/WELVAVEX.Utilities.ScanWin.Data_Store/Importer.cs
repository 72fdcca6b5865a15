/*
 * Merges every XML data store file in a folder into the shared data store singleton.
 * ImportFromFolder logs and swallows any failure from LoadAllDataStores. LoadAllDataStores rejects
 * a missing folder or one with no .xml files, skips empty files, and reads each file either as a
 * full data store model or, failing that, as a bare list of computers. A missing or mismatched
 * checksum companion file is recorded as a log entry in the imported model and does not stop the
 * import. AddComputersToDataStore then pushes each computer and log entry into the shared store.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.IO;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public class Importer : IImporter
    {
        private ILogger _logger;
        private IDataStore _dataStore;

        /// <summary>
        /// Both fields come from singletons, so every Importer instance writes into the same store
        /// and logger.
        /// </summary>
        public Importer()
        {
            _logger = Serilogger.Instance;
            _dataStore = DataStore.Instance;
        }

        /// <summary>
        /// Errors never reach the caller: a missing directory or a folder without XML files ends as
        /// one error message on the console, and the method returns normally.
        /// </summary>
        public void ImportFromFolder(string path)
        {
            try
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Information, "DataStore.Importer", $"Importing data stores from: {path}");
                LoadAllDataStores(path);
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "DataStore.Importer", $"Error importing data stores: {e.GetBaseException().Message}");
            }
        }

        private void LoadAllDataStores(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"Directory not found: {path}");
            }
            // Only the top level of the folder is searched, not its subfolders.
            var dataStoreFiles = Directory.GetFiles(path, "*.xml");
            if (dataStoreFiles == null || !dataStoreFiles.Any())
            {
                throw new FileNotFoundException($"No datastores found in path: {path}");
            }

            foreach (var dataStoreFile in dataStoreFiles)
            {
                var fileInfo = new FileInfo(dataStoreFile);
                if (fileInfo.Exists)
                {
                    // A zero-length file is reported and skipped before the try block, so it adds
                    // no log entry to the store.
                    if (fileInfo.Length == 0)
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Invalid DataStore ({Path.GetFileName(dataStoreFile)}): File is empty");
                        continue;
                    }

                    // A failure in one file is caught here, so the remaining files still import.
                    try
                    {

                        _logger.LogMessage(LogTo.Console, MessageLevel.Information, "WMI_Inventory", $"Importing Data Store: {dataStoreFile}");
                        // It is created up front so the fallback branch has an object to fill; a
                        // successful first read replaces it.
                        var importedDataStore = new DataStoreModel();
                        try
                        {
                            importedDataStore = XmlHelper.ReadFromXmlFile<DataStoreModel>(dataStoreFile);
                        }
                        catch (InvalidOperationException)
                        {
                            //the file might be the older format - it was a list of computers.
                            _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", $"Error Loading Data Store - attempting to load old format.");
                            // If this second read also throws, the outer catch logs the error and
                            // the whole file is skipped. The old format carries no timestamps, so
                            // Created and Updated are set to now.
                            importedDataStore.Computers = XmlHelper.ReadFromXmlFile<System.Collections.Generic.List<Computer>>(dataStoreFile);
                            importedDataStore.Created = DateTime.Now;
                            importedDataStore.Updated = DateTime.Now;
                        }
                        if (File.Exists(dataStoreFile + ".md5"))
                        {

                            // The hash of the XML file as it is now is compared with the text of
                            // its companion, e.g. "a.xml.md5" for "a.xml".
                            string md5 = FileHelpers.CalculateFileMd5(dataStoreFile);
                            var originalMd5 = File.ReadAllText(dataStoreFile + ".md5");
                            try
                            {
                                // If decryption fails, the raw companion text is compared as it
                                // is.
                                originalMd5 = EncryptionHelper.DecryptString(originalMd5);
                            }
                            catch
                            {
                                //if we cannot decrypt then just ignore attempting to further ensure file did not change.
                            }
                            // string.Equals is ordinal and case-sensitive, so the stored text must
                            // match CalculateFileMd5's output exactly, including any trailing
                            // newline read by ReadAllText.
                            if (!string.Equals(md5, originalMd5))
                            {
                                // A mismatch does not block the import; the computers are still
                                // merged and the message goes into the store's log.
                                importedDataStore.Log.Add(new DataStoreLogItem
                                {
                                    TimeStamp = DateTime.Now,
                                    Message = $"Imported Data Store checksum does not match checksum file: {dataStoreFile}"
                                });
                            }
                        }
                        else
                        {
                            importedDataStore.Log.Add(new DataStoreLogItem
                            {
                                TimeStamp = DateTime.Now,
                                Message = $"Imported Data Store checksum file is not present: {dataStoreFile}"
                            });

                        }
                        _logger.LogMessage(LogTo.Console, MessageLevel.Information, "WMI_Inventory", $"Merging {importedDataStore.Computers.Count} computers.");
                        AddComputersToDataStore(importedDataStore);


                    }
                    catch (Exception e)
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Error Reading DataStore ({Path.GetFileName(dataStoreFile)}): {e.Message}");

                    }
                }
            }
        }

        private void AddComputersToDataStore(DataStoreModel importedDataStores)
        {
            // This returns early when the imported list has no computers, so that file's checksum
            // log entries are dropped as well.
            if (importedDataStores == null || !importedDataStores.Computers.Any()) return;

            foreach (var computer in importedDataStores.Computers)
            {
                var existing = _dataStore.GetComputer(computer);
                // When the store has no matching computer, the imported one is added as new.
                if (existing == null)
                {
                    _dataStore.AddComputer(computer);
                }
                else
                {
                    if (existing.HasSuccessfulScan && !computer.HasSuccessfulScan)
                    {
                        //The computer file is from ScanWin 1.9 (no hardware info) - so we don't want to overwrite a good scan with an older file
                        //but we still want to update the header info.

                        existing = _dataStore.MergeComputerHeader(computer, existing);
                        _dataStore.AddComputer(existing);
                    }
                    else
                    {
                        // This branch runs whenever the imported computer has a successful scan or
                        // the stored one lacks one, so the imported record is handed to
                        // AddComputer.
                        _dataStore.AddComputer(computer);

                    }
                }
            }

            // Log entries are added after all computers have been merged.
            foreach (var logItem in importedDataStores.Log)
            {
                _dataStore.AddDataStoreLog(logItem);
            }
        }
    }
}
