using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    /// <summary>
    /// Builds, saves and reads Excel workbooks; sheets are addressed by index.
    /// </summary>
    public class ExcelAPI
    {
        public ExcelAPI()
        {
        }

        /// <summary>
        /// Starts a new workbook with one sheet; returns the sheet's index.
        /// </summary>
        public int Create_excel_application(string sheet_name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a sheet to the workbook; returns its index.
        /// </summary>
        public int Create_new_sheet(string sheet_name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appends one row of cells to the sheet.
        /// </summary>
        public void Add_row(int sheet_index, List<string> row, bool auto_fit_columns)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the table into the sheet, with the column names as first row when has_header.
        /// </summary>
        public void Add_table(DataTable table, int sheet_index, string sheet_name, bool has_header)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a sheet of an Excel file; the first row gives the column names.
        /// </summary>
        public DataTable Get_sheet_data_to_data_table(string file_path, string sheet_name)
        {
            throw new NotImplementedException();
        }

        public void Save_excel(string folder_path, string file_name, bool override_file)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Closes the workbook and frees it.
        /// </summary>
        public void Release_excel()
        {
            throw new NotImplementedException();
        }
    }
}
