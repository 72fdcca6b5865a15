namespace WELVAVEX.Utilities.ScanWin.Data_Store {

    /// <summary>
    /// Scanner reports interface.
    /// </summary>
    public interface IReports {

        /// <summary>
        /// Save all the collected files to the folder path specified.
        /// </summary>
        void SaveCollectedFiles(string path);

        /// <summary>
        /// Save the various reports XML to the path specified.
        /// </summary>
        /// <param name="baseFileName">The base file name should be DOMAIN_YYYY-MM-DD and will be appended with the type and .xml</param>
        void SaveReports(string baseFileName);
    }
}
