/*
 * The persisted data store: every scanned Computer plus a time-stamped log, with creation and
 * update times. Both lists start empty, so a newly built model has no null collections.
 */
using System;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// The data store file: the scanned computers and the data store's log.
    /// </summary>
    public class DataStoreModel
    {
        public List<Computer> Computers { get; set; } = new List<Computer>();

        public List<DataStoreLogItem> Log { get; set; } = new List<DataStoreLogItem>();

        /// <summary>
        /// DateTime is not nullable, so an unset time reads as DateTime.MinValue.
        /// </summary>
        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// A message of the data store's log.
    /// </summary>
    public class DataStoreLogItem
    {
        public DateTime TimeStamp { get; set; }

        public string Message { get; set; }
    }
}
