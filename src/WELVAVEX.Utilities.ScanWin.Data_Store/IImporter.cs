namespace WELVAVEX.Utilities.ScanWin.Data_Store {

    /// <summary>
    /// Scanned base files importer interface.
    /// </summary>
    public interface IImporter {

        /// <summary>
        /// Import scan files from the folder path.
        /// </summary>
        /// <param name="path">Folder path of scan files</param>
        void ImportFromFolder(string path);
    }
}
