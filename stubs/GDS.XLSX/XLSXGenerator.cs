/*
 * Stands in for the GDS.XLSX library (not served): XLSXGenerator.SaveXLSX, the one member the app
 * calls (ExcelUtils), writes a DataTable as an .xlsx file through the served MiniExcel package.
 * The column names become the header row and each table row a data row.
 */
using System.Data;
using MiniExcelLibs;

namespace GDS.XLSX
{
    /// <summary>
    /// Writes tables as .xlsx workbooks.
    /// </summary>
    public class XLSXGenerator
    {
        #region Methods

        /// <summary>
        /// Saves the table as the first sheet of an .xlsx file, replacing the file if present.
        /// </summary>
        /// <param name="table">The table: its column names are the header row</param>
        /// <param name="filePath">The path of the file to write</param>
        public void SaveXLSX(DataTable table, string filePath)
        {
            MiniExcel.SaveAs(filePath, table, sheetName: string.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName, overwriteFile: true);
        }

        #endregion
    }
}
