/*
 * Reads three settings from appSettings once, in the constructor, and exposes them through
 * IOptions. A shared instance is built when the class is first used. Missing or unparseable values
 * fall back: PerComputerDataStore to false and ExportLastSeenDays to 90. DataStorePath stays null
 * when absent. InventoryRequested is never read from config and starts false.
 */
using System.Configuration;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// The application settings.
    /// </summary>
    public interface IOptions
    {
        /// <summary>
        /// Folder of the data store, or "Default".
        /// </summary>
        string AppSetting_DataStorePath { get; }

        /// <summary>
        /// Name the data store after the computer instead of DataStore.xml.
        /// </summary>
        bool AppSetting_PerComputerDataStore { get; }

        /// <summary>
        /// Reports list the computers seen within this many days.
        /// </summary>
        int AppSetting_ExportLastSeenDays { get; }

        /// <summary>
        /// An inventory was asked for.
        /// </summary>
        bool InventoryRequested { get; }
    }

    /// <summary>
    /// The application settings, read from the appSettings of the program's config file.
    /// </summary>
    public class Options : IOptions
    {
        /// <summary>
        /// The static initialiser runs the constructor, so the settings are read once, when Options
        /// is first used.
        /// </summary>
        private static readonly Options _instance = new Options();

        /// <summary>
        /// Reads the appSettings.
        /// </summary>
        public Options()
        {
            var settings = ConfigurationManager.AppSettings;
            AppSetting_DataStorePath = settings["DataStorePath"];
            // TryParse is case-insensitive: "True" or "true" gives true, while a missing value or
            // "yes" leaves false.
            bool.TryParse(settings["PerComputerDataStore"], out var perComputer);
            AppSetting_PerComputerDataStore = perComputer;
            // For example, "30" gives 30, and a missing value or "abc" gives 90. Zero and negative
            // numbers are kept as they are.
            AppSetting_ExportLastSeenDays = int.TryParse(settings["ExportLastSeenDays"], out var days) ? days : 90;
        }

        /// <summary>
        /// The settings of this program.
        /// </summary>
        public static Options Instance
        {
            get { return _instance; }
        }

        public string AppSetting_DataStorePath { get; set; }

        public bool AppSetting_PerComputerDataStore { get; set; }

        public int AppSetting_ExportLastSeenDays { get; set; }

        public bool InventoryRequested { get; set; }
    }
}
