/*
 * Stand-in for the Yogesh.ExcelXml library, which no package registry serves: a small reader of
 * Excel XML Spreadsheet 2003 (SpreadsheetML) files with only the members RenreNor.DAL's
 * XmlSpreadsheetResourceImporter calls. ss:Index gaps give empty cells, cells of type Number come
 * back as numbers, and a cell's comment is the text of its Comment's ss:Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Yogesh.ExcelXml
{
    public class ExcelXmlWorkbook
    {
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        private readonly List<Worksheet> sheets = new List<Worksheet>();

        public int SheetCount
        {
            get { return sheets.Count; }
        }

        public Worksheet this[int index]
        {
            get { return sheets[index]; }
        }

        public static ExcelXmlWorkbook Import(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("ss", SpreadsheetNamespace);

            ExcelXmlWorkbook workbook = new ExcelXmlWorkbook();
            foreach (XmlElement sheetNode in document.SelectNodes("/ss:Workbook/ss:Worksheet", ns))
            {
                Worksheet sheet = new Worksheet();
                int rowIndex = 0;
                foreach (XmlElement rowNode in sheetNode.SelectNodes("ss:Table/ss:Row", ns))
                {
                    rowIndex = Position(rowNode, rowIndex);
                    Row row = sheet.RowAt(rowIndex - 1);
                    int cellIndex = 0;
                    foreach (XmlElement cellNode in rowNode.SelectNodes("ss:Cell", ns))
                    {
                        cellIndex = Position(cellNode, cellIndex);
                        Cell cell = row.CellAt(cellIndex - 1);
                        XmlElement data = cellNode.SelectSingleNode("ss:Data", ns) as XmlElement;
                        if (data != null)
                        {
                            cell.Value = ReadValue(data);
                        }
                        XmlNode comment = cellNode.SelectSingleNode("ss:Comment/ss:Data", ns);
                        if (comment != null)
                        {
                            cell.Comment = comment.InnerText;
                        }
                    }
                }
                workbook.sheets.Add(sheet);
            }
            return workbook;
        }

        /// <summary>
        /// The 1-based position of a row or cell: its ss:Index, else the one after the previous.
        /// </summary>
        private static int Position(XmlElement node, int previous)
        {
            string index = node.GetAttribute("Index", SpreadsheetNamespace);
            return index.Length > 0 ? int.Parse(index, CultureInfo.InvariantCulture) : previous + 1;
        }

        private static object ReadValue(XmlElement data)
        {
            string text = data.InnerText;
            switch (data.GetAttribute("Type", SpreadsheetNamespace))
            {
                case "Number":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean":
                    return text == "1";
                case "DateTime":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }
    }

    public class Worksheet
    {
        private readonly List<Row> rows = new List<Row>();

        public int RowCount
        {
            get { return rows.Count; }
        }

        public int ColumnCount
        {
            get
            {
                int count = 0;
                foreach (Row row in rows)
                {
                    count = Math.Max(count, row.CellCount);
                }
                return count;
            }
        }

        public Row this[int rowIndex]
        {
            get { return rowIndex < rows.Count ? rows[rowIndex] : new Row(); }
        }

        public Cell this[int columnIndex, int rowIndex]
        {
            get { return this[rowIndex][columnIndex]; }
        }

        internal Row RowAt(int index)
        {
            while (rows.Count <= index)
            {
                rows.Add(new Row());
            }
            return rows[index];
        }
    }

    public class Row
    {
        private readonly List<Cell> cells = new List<Cell>();

        public int CellCount
        {
            get { return cells.Count; }
        }

        public Cell this[int index]
        {
            get { return index < cells.Count ? cells[index] : new Cell(); }
        }

        internal Cell CellAt(int index)
        {
            while (cells.Count <= index)
            {
                cells.Add(new Cell());
            }
            return cells[index];
        }
    }

    public class Cell
    {
        public object Value { get; set; }

        public string Comment { get; set; }
    }
}
