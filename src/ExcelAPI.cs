/*
 * Builds Excel workbooks through COM interop and saves them as .xlsx files. All state sits in
 * static fields, so every instance works on one shared application and workbook.
 * Create_excel_application must run first, because the other methods read the workbook it creates.
 * After that come Create_new_sheet, Add_row or Add_table, then Save_excel, and finally Close_excel
 * or Release_excel. Most public methods catch all exceptions and report failure as -1 or false, so
 * callers must check return values.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Server
{
    public class ExcelAPI
    {
        /// <summary>
        /// excel_worksheet follows the sheet most recently created or written by Add_row.
        /// excel_worksheet_focus is the sheet Add_table writes to and the one Save_excel selects
        /// before saving.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application excel_app;
        private static Microsoft.Office.Interop.Excel.Workbook excel_workbook;
        private static Microsoft.Office.Interop.Excel.Worksheet excel_worksheet;
        private static Microsoft.Office.Interop.Excel.Worksheet excel_worksheet_focus;

        public int Create_excel_application(string default_sheet_name = "sheet1")
        {
            try
            {
#pragma warning disable CC0068 // Element type 'System.Type' causes an assembly reference. Consider removing unused member.
                // The application object is created through COM from a class ID and cast to the
                // interop Application type. It is kept hidden, so nothing appears on screen.
                excel_app = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
#pragma warning restore CC0068 // Element type 'System.Type' causes an assembly reference. Consider removing unused member.
                excel_app.Visible = false;

                excel_workbook = excel_app.Workbooks.Add(Type.Missing);
                // The new workbook's last sheet becomes the working sheet; it is set left-to-right
                // and renamed.
                excel_worksheet = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[excel_workbook.Worksheets.Count];
                excel_worksheet.Activate();
                excel_worksheet.DisplayRightToLeft = false;
                excel_worksheet.Name = default_sheet_name;

                // Returns the 1-based index of the last sheet. Any exception, including a failure
                // to create the application, returns -1.
                return ((Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[excel_workbook.Worksheets.Count]).Index;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
        public int Create_new_sheet(string sheet_name = "sheet1")
        {
            try
            {
                // The new sheet is added after the current last sheet, then re-read as the last
                // sheet. On a one-sheet workbook this returns 2. Without a workbook the call
                // throws and the method returns -1.
                excel_worksheet = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets.Add(After: excel_workbook.Sheets[excel_workbook.Worksheets.Count]);
                excel_worksheet = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[excel_workbook.Worksheets.Count];
                excel_worksheet.Activate();
                excel_worksheet.DisplayRightToLeft = false;
                excel_worksheet.Name = sheet_name;

                return ((Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[excel_workbook.Worksheets.Count]).Index;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
        public bool Add_row(int sheet_number, List<string> data_row, bool vertical_adding = true, int shift = 0)
        {
            try
            {
                // sheet_number is a 1-based worksheet index. An index out of range throws, and the
                // method returns false.
                excel_worksheet = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[sheet_number];
                excel_worksheet.Activate();
                excel_worksheet.DisplayRightToLeft = false;
                Microsoft.Office.Interop.Excel.Range last_cell = excel_worksheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                Microsoft.Office.Interop.Excel.Range used_range = excel_worksheet.UsedRange;

                // An empty sheet's used range reads back as null, so writing starts at row 1;
                // otherwise (one cell reads back as a single value) it goes one row below the last
                // used cell.
                int last_row = used_range.get_Value(Type.Missing) == null ? 1 : last_cell.Row + 1;

                // Each item goes into the next column of one row. For ["a", "b"] on a sheet whose
                // last used cell is C4, A5 and B5 are written.
                for (int j = 0; j < data_row.Count(); j++)
                {
                    excel_worksheet.Cells[last_row, j + 1] = data_row[j];
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public bool Add_table(DataTable data_table, int sheet_number = 1, string sheet_name = "sheet", bool vertical_adding = true, int shift = 0)
        {
            try
            {
                excel_app.Visible = false;
                // Sheets are added until the count equals sheet_number. With one sheet and
                // sheet_number 3, two sheets are added.
                if (sheet_number > excel_workbook.Sheets.Count)
                {
                    while (sheet_number != excel_workbook.Sheets.Count)
                    {
                        excel_worksheet = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets.Add();
                    }
                }
                // A name containing ":" anywhere loses its last character, for example "Sales:"
                // becomes "Sales". Every "/" becomes "2".
                if (sheet_name.Contains(":"))
                    sheet_name = sheet_name.Remove(sheet_name.Length - 1);
                if (sheet_name.Contains("/"))
                    sheet_name = sheet_name.Replace("/", "2");

                // Whatever sheet_number is, the table is written to the first worksheet, and that
                // sheet is renamed to sheet_name.
                excel_worksheet_focus = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[1];
                excel_worksheet_focus.Activate();
                excel_worksheet_focus.DisplayRightToLeft = false;
                excel_worksheet_focus.Name = sheet_name;

                // The last used cell sets where the table goes. On an empty sheet it is A1, so
                // last_row is 1.
                Microsoft.Office.Interop.Excel.Range last_cell = excel_worksheet_focus.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                Microsoft.Office.Interop.Excel.Range range = (Microsoft.Office.Interop.Excel.Range)excel_worksheet_focus.Range["A1", last_cell];

                int last_row = last_cell.Row;
                int last_column = last_cell.Column;

                Insert_table_to_excel(data_table, last_row, last_column, shift, vertical_adding);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        
        // Inner functions:
        private bool Insert_table_to_excel(DataTable data_table, int last_row, int last_column, int shift, bool vertical_adding)
        {
            // In case it his the first table in the sheet:
            if (last_row != 1)
                shift++;

            // Vertical example: last_row 10 and shift 0 make shift 1, so the header goes on row 11
            // in column A and data starts on row 12; shift 2 leaves rows 11 and 12 blank. When
            // last_row is 1, shift is not raised, so the header lands on row 1.
            int rows, columns;
            /* Insert data receive columns names and rows imidiatly starting from given start positions: */
            if (vertical_adding)
            {
                rows = last_row + shift;
                columns = 1;
            }
            else
            {
                columns = last_column + shift;
                rows = 1;
            }

            // Header row: one cell per DataColumn name, left to right from the start column.
            foreach (DataColumn dataColumn in data_table.Columns)
            {
                excel_worksheet_focus.Cells[rows, columns] = dataColumn.ColumnName;
                columns++;
            }

            if (vertical_adding)
            {
                rows++;
                columns = 1;
            }
            else
            {
                columns = last_column + shift;
                rows++;
            }
            // Each DataRow is written across its own row from the start column. The column goes
            // back to that start after each row.
            for (int i = 0; i < data_table.Rows.Count; i++)
            {
                foreach (object rowData in data_table.Rows[i].ItemArray)
                {
                    excel_worksheet_focus.Cells[rows, columns] = rowData;
                    columns++;
                }
                if (vertical_adding)
                    columns = 1;
                else
                    columns = last_column + shift;
                rows++;
            }

            return true;
        }
        public bool Save_excel(string file_path = "", string file_name = "debug file 1", bool override_file = true)
        {
            try
            {
                // An empty path means the user's Desktop. ".xlsx" is appended only when the name
                // lacks it.
                if (file_path == String.Empty)
                    file_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (!file_name.EndsWith(".xlsx"))
                    file_name += ".xlsx";

                // Turning off alerts lets SaveAs replace an existing file without a prompt when
                // override_file is true.
                excel_app.DisplayAlerts = false;

                // Save:
                while (File.Exists(file_path + "/" + file_name) && !override_file)
                {
                    // Without overwrite, the character just before ".xlsx" must be a digit and is
                    // raised by one until no such file exists. "debug file 1.xlsx" becomes "debug
                    // file 2.xlsx". A non-digit makes int.Parse throw, and the method returns false.
                    int file_number = int.Parse(file_name.Substring(file_name.Length - 6, 1)) + 1;

                    file_name = file_name.Remove(file_name.Length - 6, 6) + file_number.ToString() + ".xlsx";
                }

                // The last worksheet is selected before saving, so it is the selected sheet at
                // save time.
                excel_worksheet_focus = (Microsoft.Office.Interop.Excel.Worksheet)excel_workbook.Worksheets[excel_workbook.Worksheets.Count];

                Microsoft.Office.Interop.Excel.Range range = (Microsoft.Office.Interop.Excel.Range)excel_worksheet_focus.Range["A1", "A1"];
                ((Microsoft.Office.Interop.Excel.Worksheet)excel_app.ActiveWorkbook.Sheets[excel_worksheet_focus.Name]).Select(Type.Missing);
                // The path is joined with "/". The file is written as an Open XML workbook in
                // exclusive access mode.
                excel_workbook.SaveAs(file_path + "/" + file_name, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        public bool Close_excel()
        {
            try
            {
                // Quits without closing the workbook first. An exception at any step returns false
                // and skips the remaining releases.
                excel_app.Quit();
                Marshal.ReleaseComObject(excel_worksheet);
                Marshal.ReleaseComObject(excel_workbook);
                Marshal.ReleaseComObject(excel_app);
            }
            catch
            {
                return false;
            }

            return true;
        }
        public bool Release_excel()
        {
            try
            {
                // Close(false) discards unsaved changes, so Save_excel must come before this call
                // if the data is to be kept.
                excel_workbook.Close(false);
                excel_app.Quit();
                Marshal.ReleaseComObject(excel_worksheet);
                Marshal.ReleaseComObject(excel_workbook);
                Marshal.ReleaseComObject(excel_app);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
