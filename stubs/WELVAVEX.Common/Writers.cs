// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Xml.Writers), which is not available:
// written from its callers here, with only the members they use.
using System.Xml;
using System.Xml.Serialization;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Xml.AuditData;

namespace WELVAVEX.Common.Xml.Writers
{
    /// <summary>
    ///     Writes audit data, or the ScanWin data alone, to an XML file.
    /// </summary>
    public class AuditDataWriter
    {
        private readonly global::WELVAVEX.Common.Xml.AuditData.AuditData _auditData;
        private readonly ScanWinData _scanWinData;

        public AuditDataWriter(global::WELVAVEX.Common.Xml.AuditData.AuditData auditData)
        {
            _auditData = auditData;
        }

        public AuditDataWriter(ScanWinData scanWinData)
        {
            _scanWinData = scanWinData;
        }

        public void WriteToXml(string fileName)
        {
            if (_auditData != null)
            {
                XmlHelper.WriteToXmlFile(fileName, _auditData, false);
            }
            else
            {
                XmlHelper.WriteToXmlFile(fileName, _scanWinData, false);
            }
        }
    }

    /// <summary>
    ///     Writes the ADLM report to an XML file.
    /// </summary>
    public class AuditWriter
    {
        private readonly AdlmReport _report;

        public AuditWriter(AdlmReport report)
        {
            _report = report;
        }

        public void WriteToXml(string fileName)
        {
            XmlHelper.WriteToXmlFile(fileName, _report, false);
        }
    }

    /// <summary>
    ///     Writes records one at a time to an XML file whose root names the records' origin.
    /// </summary>
    public abstract class RecordWriter<T>
    {
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));
        private readonly XmlSerializerNamespaces _namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
        private XmlWriter _writer;

        public void Open(string fileName, string dataOrigin)
        {
            _writer = XmlWriter.Create(fileName, new XmlWriterSettings() { Indent = true });
            _writer.WriteStartDocument();
            _writer.WriteStartElement(typeof(T).Name + "s");
            _writer.WriteAttributeString("DataOrigin", dataOrigin);
        }

        public void WriteRecord(T record)
        {
            _serializer.Serialize(_writer, record, _namespaces);
        }

        public void Close()
        {
            _writer.WriteEndElement();
            _writer.WriteEndDocument();
            _writer.Dispose();
            _writer = null;
        }
    }

    /// <summary>
    ///     Writes the ESI (MSI) data records.
    /// </summary>
    public class MsiWriter : RecordWriter<MsiDataRecord>
    {
    }

    /// <summary>
    ///     Writes the hardware data records.
    /// </summary>
    public class HardwareWriter : RecordWriter<HardwareDataRecord>
    {
    }

    /// <summary>
    ///     Writes the metered data records.
    /// </summary>
    public class MeteredDataWriter : RecordWriter<MeteredDataRecord>
    {
    }

    /// <summary>
    ///     Writes the EXE data records.
    /// </summary>
    public class ExeWriter : RecordWriter<ExeDataRecord>
    {
    }
}
