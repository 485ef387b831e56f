using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using OfficeOpenXml;

namespace Server
{
    /// <summary>
    /// Builds, saves and reads Excel workbooks (.xlsx, through EPPlus); sheets are addressed by
    /// index, the first sheet being 1.
    /// </summary>
    public class ExcelAPI
    {
        ExcelPackage Package;

        public ExcelAPI()
        {
        }

        /// <summary>
        /// Starts a new workbook with one sheet; returns the sheet's index.
        /// </summary>
        public int Create_excel_application(string sheet_name)
        {
            Release_excel();
            Package = new ExcelPackage();
            return Create_new_sheet(sheet_name);
        }

        /// <summary>
        /// Adds a sheet to the workbook; returns its index.
        /// </summary>
        public int Create_new_sheet(string sheet_name)
        {
            Package.Workbook.Worksheets.Add(sheet_name);
            return Package.Workbook.Worksheets.Count;
        }

        /// <summary>
        /// Appends one row of cells to the sheet.
        /// </summary>
        public void Add_row(int sheet_index, List<string> row, bool auto_fit_columns)
        {
            ExcelWorksheet sheet = Package.Workbook.Worksheets[sheet_index];
            int row_index = sheet.Dimension == null ? 1 : sheet.Dimension.End.Row + 1;
            for (int i = 0; i < row.Count; i++)
                sheet.Cells[row_index, i + 1].Value = row[i];
            if (auto_fit_columns && row_index == 1)
                sheet.Cells.AutoFitColumns();
        }

        /// <summary>
        /// Writes the table into the sheet, with the column names as first row when has_header.
        /// </summary>
        public void Add_table(DataTable table, int sheet_index, string sheet_name, bool has_header)
        {
            ExcelWorksheet sheet = Package.Workbook.Worksheets[sheet_index];
            sheet.Name = sheet_name;
            sheet.Cells[1, 1].LoadFromDataTable(table, has_header);
        }

        /// <summary>
        /// Reads a sheet of an Excel file; the first row gives the column names.
        /// </summary>
        public DataTable Get_sheet_data_to_data_table(string file_path, string sheet_name)
        {
            DataTable table = new DataTable(sheet_name);
            using (ExcelPackage package = new ExcelPackage(new FileInfo(file_path)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets[sheet_name];
                if (sheet == null || sheet.Dimension == null)
                    return table;
                int columns = sheet.Dimension.End.Column;
                for (int column = 1; column <= columns; column++)
                    table.Columns.Add(sheet.Cells[1, column].Text);
                for (int row = 2; row <= sheet.Dimension.End.Row; row++)
                {
                    DataRow data_row = table.NewRow();
                    for (int column = 1; column <= columns; column++)
                        data_row[column - 1] = sheet.Cells[row, column].Text;
                    table.Rows.Add(data_row);
                }
            }
            return table;
        }

        /// <summary>
        /// Saves the workbook as folder_path\file_name.xlsx; an existing file is replaced only when
        /// override_file, else the save fails with IOException.
        /// </summary>
        public void Save_excel(string folder_path, string file_name, bool override_file)
        {
            FileInfo file = new FileInfo(Path.Combine(folder_path, file_name + ".xlsx"));
            if (file.Exists && !override_file)
                throw new IOException(file.FullName + " exists.");
            Package.SaveAs(file);
        }

        /// <summary>
        /// Closes the workbook and frees it.
        /// </summary>
        public void Release_excel()
        {
            if (Package != null)
                Package.Dispose();
            Package = null;
        }
    }
}
