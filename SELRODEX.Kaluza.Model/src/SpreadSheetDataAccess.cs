/*
 * Reads a spreadsheet saved as XML from a memory stream into a TableFormat. The first Row of the
 * single Table becomes the title, the second supplies the column captions, and each later row
 * becomes a data row. The constructor stores the stream and a fresh TableFormat, and ParseData
 * must then be called to load the document and fill the table. Cell positions follow ss:Index
 * attributes, and cells whose style has the format 0% are rescaled to percent text by looking the
 * style up in the Styles section.
 */
using SELRODEX.Kaluza.Model.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SELRODEX.Kaluza.Model
{
    public class SpreadSheetDataAccess
    {
        #region Propertes
        /// <summary>
        /// Names are matched with their ss prefix as written, so lookups depend on the document
        /// using that prefix.
        /// </summary>
        private const string StyleAttributeId = "ss:StyleID";
        private const string StyleElementId = "ss:ID";
        private const string FormatAttribute = "ss:Format";
        private const string IndexAttribute = "ss:Index";
        private const string StylesElement = "Styles";
        private const string RowElement = "Row";
        private const string TableElement = "Table";

        /// <summary>
        /// Gets the Table information.
        /// </summary>
        public MemoryStream Data { get; private set; }
        /// <summary>
        /// Gets or sets a TableFormat.
        /// </summary>
        public TableFormat TableInfo { get; set; }

        /// <summary>
        /// Gets the caption list.
        /// </summary>
        public List<string> CaptionList
        {
            get
            {
                // When TableInfo is null this returns a new empty list on each call, so additions
                // to it are lost.
                return TableInfo!=null? TableInfo.CaptionList: new List<string>();
            }
        }
        #endregion

        #region Fields
        private readonly XmlDocument _XmlDocument;
        #endregion
        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="SpreadSheetDataAccess"/> class. 
        /// </summary>
        /// <param name="data"></param>
        public SpreadSheetDataAccess(MemoryStream data)
        {
            Data = data;
            TableInfo = new TableFormat();
            // With XmlResolver null, loading resolves no external DTDs or entities.
            _XmlDocument = new XmlDocument { XmlResolver = null };
        }

        /// <summary>
        /// Parse the excel xml format and generate data table.
        /// </summary>
        /// <param name="errorMessage">error string.</param>
        public bool ParseData(out string errorMessage)
        {
            if (Data == null)
            {
                errorMessage = Resources.InputDataIsNullError;

                return false;
            }

            try
            {
                _XmlDocument.Load(Data);
                var list = _XmlDocument.GetElementsByTagName(TableElement);
                // With no Table at all this check passes, then list[0] throws and the catch
                // returns its message.
                if (list.Count > 1)
                {
                    errorMessage = Resources.TooManyTablesError;

                    return false;
                }
                // moveCount counts the non-Row children seen so far, so i - moveCount is the
                // number of Row elements before node: 0 marks the title row and 1 the caption row.
                var moveCount = 0;

                for (var i = 0; i < list[0].ChildNodes.Count; i++)
                {
                    var node = list[0].ChildNodes[i];
                    if (!node.Name.Equals(RowElement))
                    {
                        moveCount++;
                        continue;
                    }
                    if (i == moveCount)
                    {
                        TableInfo.Title = node.InnerText;
                        continue;
                    }
                    if (i == moveCount + 1)
                    {
                        for (var j = 0; j < node.ChildNodes.Count; j++)
                        {
                            var captionNode = node.ChildNodes[j];
                            TableInfo.CaptionList.Add(captionNode.InnerText);
                            // Each caption becomes both a list entry and a table column, so
                            // duplicate captions make Columns.Add throw.
                            TableInfo.Table.Columns.Add(captionNode.InnerText);
                        }
                        continue;
                    }
                    var row = TableInfo.Table.NewRow();
                    // k is the target column and advances by one per cell unless ss:Index resets
                    // it. For example, a cell with no index, then one with ss:Index 4, then one
                    // with no index fill columns 0, 3 and 4.
                    var k = 0;
                    for (var j = 0; j < node.ChildNodes.Count; j++)
                    {
                        var itemNode = node.ChildNodes[j];
                        var sIndex = GetCellIndex(itemNode);
                        if (!string.IsNullOrEmpty(sIndex))
                        {
                            // ss:Index is 1-based, so it is converted to a 0-based column here; a
                            // non-numeric value throws FormatException.
                            k = int.Parse(sIndex) - 1;
                        }
                        var value = itemNode.InnerText;
                        var sKyeStyleId = GetStyleID(itemNode);
                        if (!string.IsNullOrEmpty(sKyeStyleId))
                        {
                            string format;
                            GetFormatByStyleId(sKyeStyleId, out format);
                            // Only the exact format 0% is rescaled: a cell value 0.25 becomes 0.25
                            // * 100 = 25, written as 25% in the current culture.
                            if (format == "0%")
                            {
                                format = "{0}%";
                                value = string.Format(format, double.Parse(value, CultureInfo.InvariantCulture) * 100);
                            }
                        }
                        row[k] = value;
                        k++;
                    }
                    TableInfo.Table.Rows.Add(row);
                }
                errorMessage = string.Empty;

                return true;
            }
            catch (Exception ex)
            {
                // Every exception becomes a false result carrying its message; rows added before
                // the failure stay in TableInfo.
                errorMessage = ex.Message;

                return false;
            }

        }
        #region Private Function
        private string GetStyleID(XmlNode node)
        {
            var sKyeStyleId = string.Empty;
            if (node.Attributes != null && node.Attributes[StyleAttributeId] != null)
            {
                sKyeStyleId = node.Attributes[StyleAttributeId].Value;
            }
            return sKyeStyleId;
        }

        /// <summary>
        /// Scans every style in every Styles element for a matching ss:ID and takes the ss:Format
        /// of its first child that has one; with no match the format stays empty.
        /// </summary>
        private void GetFormatByStyleId(string keyStyleId, out string formatValue)
        {
            formatValue = string.Empty;
            if (string.IsNullOrEmpty(keyStyleId))
                return;
            var list = _XmlDocument.GetElementsByTagName(StylesElement);
            foreach (XmlNode node in list)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Attributes == null || n.Attributes[StyleElementId] == null)
                        continue;
                    var value = n.Attributes[StyleElementId].Value;
                    if (keyStyleId != value)
                        continue;
                    foreach (XmlNode nItem in n.ChildNodes)
                        if (nItem.Attributes != null && nItem.Attributes[FormatAttribute] != null)
                        {
                            formatValue = nItem.Attributes[FormatAttribute].Value;

                            // Returning here stops at the first match, so a later style with the
                            // same ID is ignored.
                            return;
                        }
                }
            }
        }

        private string GetCellIndex(XmlNode node)
        {
            // An empty result means the cell has no ss:Index, which leaves k unchanged in
            // ParseData.
            var index = string.Empty;
            if (node.Attributes != null && node.Attributes[IndexAttribute] != null)
            {
                index = node.Attributes[IndexAttribute].Value;
            }
            return index;
        }
        #endregion
        #endregion
    }
}
