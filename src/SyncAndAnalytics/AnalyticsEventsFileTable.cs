/*
 * Keeps a persistent map from analytics data file names to upload failure counts in an XML file
 * under the analytics data folder. The constructor loads the table, and each change writes the
 * whole table back, so counts outlive the process. Any load problem, including a missing file,
 * malformed XML or a bad item, discards all entries and starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsEventsFileTable
    {
        // Constants

        private const string c_filename = @"filedata.xml";


        // Node and attribute names

        private const string c_tableName = @"table";
        private const string c_itemName = @"item";
        private const string c_filenameAttribute = @"filename";
        private const string c_numAttribute = @"num";


        // Member variables

        private readonly Dictionary<string, int> m_fileTable;
        private readonly string m_filename;


        // Construction

        public AnalyticsEventsFileTable()
        {
            m_filename = Path.Combine(AppSettings.AnalyticsDataPath, c_filename);

            m_fileTable = new Dictionary<string, int>();

            try
            {
                // A missing file or root element throws and is handled by the catch below like any
                // other load error.
                IEnumerable<XElement> items = XDocument.Load(m_filename).Root.Elements(c_itemName);
                foreach (XElement item in items)
                {
                    XAttribute filenameAttr = item.Attribute(c_filenameAttribute);
                    if (filenameAttr == null)
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable is missing the \"filename\" attribute.");

                    XAttribute numAttr = item.Attribute(c_numAttribute);
                    if (numAttr == null)
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable is missing the \"num\" attribute.");

                    int failureCount;
                    if (!Int32.TryParse(numAttr.Value, out failureCount))
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable contains a \"num\" attribute that cannot be parsed.");

                    // Add throws on a duplicate filename, which also empties the whole table
                    // through the catch.
                    m_fileTable.Add(filenameAttr.Value, failureCount);
                }
            }
            catch (Exception)
            {
                // Replacing the dictionary drops the items read before the failing one, so a
                // partly valid file yields an empty table.
                m_fileTable = new Dictionary<string, int>();
            }
        }


        // Public methods

        public int GetNumFailuresForFile(string filename)
        {
            // Files that are not in the table report zero failures.
            int result;
            if (!m_fileTable.TryGetValue(filename, out result))
                return 0;
            else
                return result;
        }

        /// <summary>
        /// An unseen file starts at 1, so after three calls its count is 3 and each call persists
        /// the table.
        /// </summary>
        public void IncreaseNumFailuresForFile(string filename)
        {
            if (m_fileTable.ContainsKey(filename))
                ++m_fileTable[filename];
            else
                m_fileTable[filename] = 1;

            WriteTable();
        }

        public void RemoveFile(string filename)
        {
            m_fileTable.Remove(filename);

            WriteTable();
        }


        // Private methods

        private void WriteTable()
        {
            // Rebuilds the document from the dictionary as a table root holding one item per entry
            // with filename and num attributes, then overwrites the file. Write errors are
            // ignored, which leaves the in-memory counts current but the file behind.
            try
            {
                XElement rootElement = new XElement(c_tableName);

                foreach (var item in m_fileTable)
                {
                    rootElement.Add(
                        new XElement(c_itemName, new XAttribute[] { new XAttribute(c_filenameAttribute, item.Key), new XAttribute(c_numAttribute, item.Value) })
                        );
                }

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;

                using (XmlWriter xmlWriter = XmlWriter.Create(m_filename, xmlWriterSettings))
                    rootElement.WriteTo(xmlWriter);
            }
            catch (Exception) { }
        }
    }
}
