// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Utilities.Helpers.ExcelHelper), which is not available:
// written from its callers here, with only the members they use.
using ClosedXML.Excel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace WELVAVEX.Common.Utilities.Helpers.ExcelHelper
{
    /// <summary>
    ///     Builds an .xlsx workbook of one sheet per list of rows (ClosedXML).
    /// </summary>
    public class ExcelHelper
    {
        private readonly string _fileName;
        private readonly XLWorkbook _workbook;

        public ExcelHelper(string fileName, string title, string subject, string category)
        {
            _fileName = fileName;
            _workbook = new XLWorkbook();
            _workbook.Properties.Title = title;
            _workbook.Properties.Subject = subject;
            _workbook.Properties.Category = category;
        }

        /// <summary>
        ///     Adds a sheet: a header row of each property's [Description] (else its name), then one row per item.
        ///     The title goes in the page header; a password protects the sheet (an empty one protects it without a password).
        /// </summary>
        public void CreateSheet<T>(string sheetName, string title, List<T> data, string password = null)
        {
            IXLWorksheet sheet = _workbook.Worksheets.Add(sheetName);
            PropertyInfo[] properties = typeof(T).GetProperties();

            for (int column = 0; column < properties.Length; column++)
            {
                sheet.Cell(1, column + 1).Value = properties[column].GetCustomAttribute<DescriptionAttribute>()?.Description ?? properties[column].Name;

                for (int row = 0; row < data.Count; row++)
                {
                    sheet.Cell(row + 2, column + 1).Value = XLCellValue.FromObject(properties[column].GetValue(data[row]));
                }
            }

            if (title != null)
            {
                sheet.PageSetup.Header.Center.AddText(title);
            }

            if (password == string.Empty)
            {
                sheet.Protect();
            }
            else if (password != null)
            {
                sheet.Protect(password);
            }
        }

        /// <summary>
        ///     Adds a sheet with no title.
        /// </summary>
        public void CreateSheet<T>(string sheetName, List<T> data, string password)
        {
            CreateSheet(sheetName, null, data, password);
        }

        /// <summary>
        ///     Lets the cells of a column be changed on a protected sheet.
        /// </summary>
        public void UnlockColumn(string sheetName, int column)
        {
            _workbook.Worksheet(sheetName).Column(column).Style.Protection.Locked = false;
        }

        /// <summary>
        ///     Keeps a cell from being changed on a protected sheet.
        /// </summary>
        public void LockCell(string sheetName, string cellReference)
        {
            _workbook.Worksheet(sheetName).Cell(cellReference).Style.Protection.Locked = true;
        }

        /// <summary>
        ///     Writes the .xlsx file; a password protects the workbook's structure.
        /// </summary>
        public void Save(string password = null)
        {
            if (password != null)
            {
                _workbook.Protect(password);
            }

            _workbook.SaveAs(_fileName);
        }
    }
}
