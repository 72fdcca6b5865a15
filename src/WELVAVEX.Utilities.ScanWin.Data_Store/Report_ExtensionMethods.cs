/*
 * Adds Siemens licence-borrowing checks to Computer for reports: client borrowing is a "License
 * Borrow" registry key with a non-empty value, and server borrowing is a FlexLMUTIL decoded
 * content inside a "Get LMUTIL" file. Every match is an exact, case-sensitive Equals.
 */
using WELVAVEX.Utilities.ScanWin.Common;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store {

    /// <summary>
    /// Report extension method.
    /// </summary>
    public static class Report_ExtensionMethods {

        /// <summary>
        /// Does the computer have Siemens client license borrowing?
        /// </summary>
        /// <param name="computer">Computer to check</param>
        /// <returns>T/F</returns>
        public static bool HasSiemensClientLicenseBorrowing(this Computer computer)
                    => computer.RegistryKeys.Where(w => w.Name.Equals("License Borrow") && !string.IsNullOrEmpty(w.Value)).FirstOrDefault() != null;

        /// <summary>
        /// Does the computer have Siemens server license borrowing?
        /// </summary>
        /// <param name="computer">Computer to check</param>
        /// <returns>T/F</returns>
        public static bool HasSiemensServerLicenseBorrowing(this Computer computer)
            => (from file in computer.Files.Where(w => w.Description.Equals("Get LMUTIL"))
                from content in file.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL"))
                select content).FirstOrDefault() != null;

        /// <summary>
        /// Count the siemens server licenses borrowed
        /// </summary>
        /// <param name="computer">Computer to check</param>
        /// <returns>Count > 0: Count = 0</returns>
        public static int CountSiemensServerLicenseBorrowed(this Computer computer) {
            // Uses the same filter as HasSiemensServerLicenseBorrowing, so the count is above zero
            // exactly when that method returns true. The query is deferred, so it is evaluated
            // again by each later call on it.
            IEnumerable<FileDecodedContents> lmFlexUtil = from file in computer.Files.Where(w => w.Description.Equals("Get LMUTIL"))
                                                          from content in file.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL"))
                                                          select content;

            if (lmFlexUtil.Any()) {
                // Counts every matching decoded content, not every file. For example, two "Get
                // LMUTIL" files holding 1 and 2 FlexLMUTIL contents give 3.
                return lmFlexUtil.Count();
            } else {
                // A computer with no matching file or content reaches this branch.
                return 0;
            }
        }

        /// <summary>
        /// Count the siemens server licenses borrowed.
        /// </summary>
        public static int CountSiemensServerLicenseBorrowed(this IEnumerable<Computer> computers) {
            // A null collection yields 0 instead of an exception.
            if (computers == null) {
                return 0;
            }

            int count = 0;
            foreach (Computer c in computers) {
                // Adds up the per-computer overload. For example, computers with counts 3, 0 and 1
                // give 4.
                count += CountSiemensServerLicenseBorrowed(c);
            }

            // An empty collection skips the loop and returns 0.
            return count;
        }
    }
}
