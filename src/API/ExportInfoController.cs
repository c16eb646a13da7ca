
/*
 * Builds an in-memory legacy Excel (.xls) workbook from a DataTable with NPOI. The workbook has
 * two sheets with the same layout: a merged title in row 0, column headers in row 1, then data
 * from row 2 down. The first sheet holds every DataTable row, and the second holds only the first
 * beatNum rows. Column 0 of every row carries competName, so returnRow writes the header captions
 * one column to the right.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace JaltaNex.Web.Controllers.API
{
    public class ExportInfoController : CustomApiController
    {
        /// <summary>
        /// Returns the stream already rewound to position 0. If anything inside the try throws,
        /// including a null dt, it returns null instead, so callers must check for null. Example:
        /// with 3 columns, 25 rows and beatNum 10, the first sheet fills rows 0–26 over columns
        /// 0–3, and the second fills rows 0–11.
        /// </summary>
        public MemoryStream export(DataTable dt, string competName, string sheetName = "全部数据", int beatNum = 10)
        {
            // These three calls run before the try, so a failure here reaches the caller instead
            // of becoming a null result.
            NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet1 = hssfworkbook.CreateSheet(sheetName);
            //创建一行Cell
            NPOI.SS.UserModel.IRow row = sheet1.CreateRow(0);
            NPOI.SS.UserModel.ICell cell = null;
            try
            {
                # region 处理数据表
                int _rowCount = dt.Rows.Count;
                int _cellCount = dt.Columns.Count;

                #endregion
                // 样式

                // column header
                NPOI.SS.UserModel.IFont headerFont = hssfworkbook.CreateFont();
                headerFont.FontName = "宋体";
                headerFont.Boldweight = 12;
                // Despite its name, headerStyle is applied to every data cell below. titleStyle
                // goes on the column header row, and cellTitleStyle goes on the merged title.
                NPOI.SS.UserModel.ICellStyle headerStyle = hssfworkbook.CreateCellStyle();
                headerStyle.SetFont(headerFont);
                // 单元格标题样式定义
                NPOI.HSSF.UserModel.HSSFCellStyle titleStyle = (NPOI.HSSF.UserModel.HSSFCellStyle)hssfworkbook.CreateCellStyle();
                NPOI.HSSF.UserModel.HSSFFont titleFont = (NPOI.HSSF.UserModel.HSSFFont)hssfworkbook.CreateFont();
                titleFont.FontName = "宋体";
                titleFont.Boldweight = 24;
                titleFont.FontHeightInPoints = 11;
                titleStyle.SetFont(titleFont);
                NPOI.HSSF.UserModel.HSSFCellStyle cellTitleStyle = (NPOI.HSSF.UserModel.HSSFCellStyle)hssfworkbook.CreateCellStyle();
                NPOI.HSSF.UserModel.HSSFFont cellTitleFont = (NPOI.HSSF.UserModel.HSSFFont)hssfworkbook.CreateFont();
                cellTitleFont.FontName = "宋体";
                cellTitleFont.Boldweight = cellTitleFont.Boldweight;
                cellTitleFont.FontHeightInPoints = 14;
                cellTitleStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                cellTitleStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                cellTitleStyle.SetFont(cellTitleFont);

                #region 头部信息

                // 设置标题
                cell = row.CreateCell(0);
                cell.SetCellValue(competName + " " + sheetName);
                cell.CellStyle = cellTitleStyle;
                // The merge spans columns 0 to dt.Columns.Count inclusive, which is Count + 1
                // columns: the competName column plus one for each DataTable column.
                NPOI.SS.Util.CellRangeAddress rangeAddress =
                        new NPOI.SS.Util.CellRangeAddress(0, 0, 0, dt.Columns.Count);
                sheet1.AddMergedRegion(rangeAddress);

                // titles Index 在第二行
                row = sheet1.CreateRow(1);
                // Widths are in 1/256 of a character, so column 0 is about 40 characters wide, and
                // each data column (5 * 1024 in returnRow) is about 20.
                sheet1.SetColumnWidth(0, 10 * 1024);
                row.CreateCell(0).SetCellValue("大赛名称");
                row.Cells[0].CellStyle = titleStyle;
                row = returnRow(dt, sheet1, row, titleStyle, 1);
                #endregion

                #region 导出全部数据

                // DataTable row j goes to sheet row j + 2, below the title and the headers.
                for (int j = 0; j < _rowCount; j++)
                {
                    row = sheet1.CreateRow((j + 2));
                    // k runs up to _cellCount inclusive. Column 0 gets competName, and column k
                    // gets DataTable column k - 1 written as text through ToString, so numbers and
                    // dates lose their type and DBNull becomes an empty string.
                    for (int k = 0; k < _cellCount + 1; k++)
                    {
                        cell = row.CreateCell(k);

                        if (k == 0)
                        {
                            cell.SetCellValue(competName);
                        }
                        else
                        {
                            cell.SetCellValue(dt.Rows[j][k - 1].ToString());
                        }

                        cell.CellStyle = headerStyle;
                    }
                }
                #endregion
                #region 导出10条

                // This repeats the title and header layout of the first sheet; only the title text
                // differs.
                sheet1 = hssfworkbook.CreateSheet("胜出人员");
                row = sheet1.CreateRow(0);
                cell = row.CreateCell(0);
                cell.SetCellValue(competName + " 胜出结果");
                cell.CellStyle = cellTitleStyle;
                rangeAddress =
                         new NPOI.SS.Util.CellRangeAddress(0, 0, 0, dt.Columns.Count);
                sheet1.AddMergedRegion(rangeAddress);

                // titles Index 在第二行
                row = sheet1.CreateRow(1);
                sheet1.SetColumnWidth(0, 10 * 1024);
                row.CreateCell(0).SetCellValue("大赛名称");
                row.Cells[0].CellStyle = titleStyle;
                row = returnRow(dt, sheet1, row, titleStyle, 1);


                // Stops at beatNum or at the row count, whichever is smaller. beatNum 10 with 4
                // rows writes 4 rows, and a beatNum of 0 or less writes no data rows.
                for (int j = 0; j < beatNum && j < _rowCount; j++)
                {
                    row = sheet1.CreateRow((j + 2));
                    for (int k = 0; k < _cellCount + 1; k++)
                    {
                        cell = row.CreateCell(k);

                        if (k == 0)
                        {
                            cell.SetCellValue(competName);
                        }
                        else
                        {
                            cell.SetCellValue(dt.Rows[j][k - 1].ToString());
                        }

                        cell.CellStyle = headerStyle;
                    }
                }
                #endregion


                System.IO.MemoryStream ms =
                        new System.IO.MemoryStream();

                hssfworkbook.Write(ms);
                // Write leaves the position at the end, so rewinding to 0 lets the caller read the
                // file from its first byte.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return ms;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes each column's Caption (ColumnName when no caption is set) into row at column
        /// Ordinal + addIndex, sets that column's width, and returns the same row. row.Cells is
        /// indexed by position in the row's cell list. That position equals the column number here
        /// only because the callers create column 0 first and this loop adds the columns in order.
        /// </summary>
        public NPOI.SS.UserModel.IRow returnRow(DataTable dt, NPOI.SS.UserModel.ISheet sheet,
            NPOI.SS.UserModel.IRow row, NPOI.HSSF.UserModel.HSSFCellStyle titleStyle, int addIndex)
        {

            foreach (DataColumn dc in dt.Columns)
            {

                sheet.SetColumnWidth(dc.Ordinal + addIndex, 5 * 1024);
                row.CreateCell(dc.Ordinal + addIndex).SetCellValue(dc.Caption);
                row.Cells[dc.Ordinal + addIndex].CellStyle = titleStyle;
            }

            return row;
        }
    }
}
