/*
 * Records for files the scan looked for and what was decoded from them, plus registry values and
 * environment variables. A FileInformation can carry collected content both as text and as hex,
 * along with decoded items and the publishers found; its lists start empty.
 * FileDecodedContents.ToString builds a short label from its filled-in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// A file the scan looked for, with its contents when collected.
    /// </summary>
    public class FileInformation
    {
        public string FileName { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        public string Content { get; set; }

        public bool FileCollected { get; set; }

        /// <summary>
        /// Starts empty, so callers can add decoded items without a null check.
        /// </summary>
        public List<FileDecodedContents> DecodedContents { get; set; } = new List<FileDecodedContents>();

        public string AccessError { get; set; }

        public string Error { get; set; }

        public DateTime? Accessed { get; set; }

        public List<PublisherFound> PublishersFound { get; set; } = new List<PublisherFound>();

        public string EncodedHexContent { get; set; }

        /// <summary>
        /// Not nullable, so a file whose size was never read shows 0.
        /// </summary>
        public long Size { get; set; }

        public DateTime? CreatedDate { get; set; }

        public DateTime? LastWriteDate { get; set; }

        public string Publisher { get; set; }

        public DateTime? DateFound { get; set; }
    }

    /// <summary>
    /// A piece of information decoded from a file (license, serial, subscription...).
    /// </summary>
    public class FileDecodedContents
    {
        public string DecodedContentType { get; set; }

        public string Type { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Serial { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The content type, product, version and serial that are set, comma separated.
        /// </summary>
        public override string ToString()
        {
            // Null and empty parts are dropped before joining. Example: DecodedContentType
            // "License", Product null, Version "" and Serial "S1" give "License, S1". Type and
            // Description never appear, and with all four empty the result is "".
            return string.Join(", ", new[] { DecodedContentType, Product, Version, Serial }.Where(w => !string.IsNullOrEmpty(w)));
        }
    }

    /// <summary>
    /// A publisher found in a file.
    /// </summary>
    public class PublisherFound
    {
        public string Name { get; set; }

        public string Information { get; set; }

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        public int NumberOfFiles { get; set; }
    }

    /// <summary>
    /// A registry value read by the scan.
    /// </summary>
    public class RegistryKeyValue
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Publisher { get; set; }

        public string Package { get; set; }
    }

    /// <summary>
    /// An environment variable of a computer.
    /// </summary>
    public class EnvironmentVariable
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
