// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Xml), which is not available:
// written from its callers here, with only the members they use.
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace WELVAVEX.Common.Xml
{
    /// <summary>
    ///     Collects report rows and writes them to an XML file with XmlSerializer.
    /// </summary>
    public abstract class XmlItemSerializer<T>
    {
        public List<T> Items { get; set; } = new List<T>();

        public void AddRange(IEnumerable<T> items)
        {
            Items.AddRange(items);
        }

        public void WriteToXml(string fileName)
        {
            XmlHelper.WriteToXmlFile(fileName, Items, false);
        }
    }

    /// <summary>
    ///     The autodesk_scout report.
    /// </summary>
    public class ScoutXmlSerializer : XmlItemSerializer<AutodeskScoutItem>
    {
    }

    /// <summary>
    ///     The files_collected report.
    /// </summary>
    public class FileCollectedXmlSerializer : XmlItemSerializer<FilesCollectedItem>
    {
    }

    /// <summary>
    ///     The publishers_found report.
    /// </summary>
    public class PublisherFoundXmlSerializer : XmlItemSerializer<PublishersFoundItem>
    {
    }

    /// <summary>
    ///     The software_usage report.
    /// </summary>
    public class SoftwareUsageXmlSerializer : XmlItemSerializer<SoftwareUsageItem>
    {
    }
}
