/*
 * Defines the contract for a ScanWin data store that holds one DataStoreModel together with live
 * lists of scanned computers and log entries, which callers read and change through the add, get,
 * merge and remove members. The two GetComputer overloads return null when nothing matches, so a
 * caller must check for null before passing a match to MergeComputerHeader, which hands back the
 * computer it updated. Bulk removals report how many computers they removed, and
 * RemoveOldComputers measures age from the last scan start rather than from the current time.
 * ReloadDataStore and UnloadDataStore take a flag that decides whether pending changes are saved
 * before the stored state is replaced or released. SaveDataStore may also purge old entries.
 * ValidateDataStorePath checks the configured location.
 */
using WELVAVEX.Utilities.ScanWin.Common;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Data_Store {
    /// <summary>
    /// ScanWin data store interface.
    /// </summary>
    public interface IDataStore {
        /// <summary>
        /// Gets the reference to the DataStore.
        /// </summary>
        DataStoreModel DataStoreInstance { get; }

        /// <summary>
        /// Gets the reference to the computers collection.
        /// </summary>
        List<Computer> Computers { get; }

        /// <summary>
        /// Gets the reference to the log items.
        /// </summary>
        List<DataStoreLogItem> Log { get; }

        /// <summary>
        /// A read-only string exposed beside DataStorePath; the interface fixes only that callers
        /// can read it, not what it holds or how it is formatted.
        /// </summary>
        string DATASTORE { get; }
        /// <summary>
        /// This is the location that ValidateDataStorePath checks, so callers should validate it
        /// before they rely on save, reload or unload.
        /// </summary>
        string DataStorePath { get; }

        /// <summary>
        /// Adds a log item to the log collection.
        /// </summary>
        /// <param name="logItem"></param>
        void AddDataStoreLog(DataStoreLogItem logItem);

        /// <summary>
        /// Adds a computer to the computers collection.
        /// </summary>
        /// <param name="computer">Computer to add</param>
        void AddComputer(Computer computer);

        /// <summary>
        /// Finds a computer to update.
        /// </summary>
        /// <param name="computer">Computer to match</param>
        /// <returns>NULL or Computer</returns>
        Computer GetComputer(Computer computer);

        /// <summary>
        /// Finds a computer to update.
        /// </summary>
        /// <param name="nameFromDiscovery">Name from discovery</param>
        /// <param name="nameFromWmi">Name from WMI</param>
        /// <param name="connectedIpAddress">Connected IP address</param>
        /// <returns>NULL or Computer</returns>
        Computer GetComputer(string nameFromDiscovery, string nameFromWmi, string connectedIpAddress);

        /// <summary>
        /// Merges the computer header.
        /// </summary>
        /// <param name="fromComputer">Computer to base the Computer header on</param>
        /// <param name="toComputer">Computer to update the header on</param>
        /// <returns>Computer to update the header on</returns>
        Computer MergeComputerHeader(Computer fromComputer, Computer toComputer);

        /// <summary>
        /// Reloads the data store. Saves the data store first, if changed.
        /// </summary>
        /// <param name="saveIfChanges">T/F - Save the data store if any modifications made</param>
        void ReloadDataStore(bool saveIfChanges);

        /// <summary>
        /// Removes a Computer from the computers collection.
        /// </summary>
        /// <param name="computer">Computer to remove</param>
        void RemoveComputer(Computer computer);

        /// <summary>
        /// Removes Computers from the computers collection.
        /// </summary>
        /// <param name="computers">IEnumerable Computers to remove</param>
        void RemoveComputers(IEnumerable<Computer> computers);

        /// <summary>
        /// Removes non-scanned Computers from the computers collection.
        /// </summary>
        /// <returns>Number of computers removed</returns>
        int RemoveNonScannedComputers();

        /// <summary>
        /// Removes Computers from the data store older than the days offset from the last scan start.
        /// </summary>
        /// <param name="days">Number of days offset from the last scan start</param>
        /// <returns>Number of records deleted</returns>
        int RemoveOldComputers(int days);

        /// <summary>
        /// Saves the data store and possibly purges old entries.
        /// </summary>
        void SaveDataStore();

        /// <summary>
        /// Unloads the data store. Saves the data store, first, if changed.
        /// </summary>
        /// <param name="saveIfChanges">T/F - Save the data store if any modifications made</param>
        void UnloadDataStore(bool saveIfChanges);

        /// <summary>
        /// Validates the data store location path.
        /// </summary>
        bool ValidateDataStorePath();
    }
}
