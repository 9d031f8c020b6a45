// Stand-in for the Microsoft.Office.Interop.Excel primary interop assembly (not served here).
// It declares only the COM types and members ExcelAPI names, so ExcelAPI builds; Excel itself is
// absent, so no object of these types is ever created and ExcelAPI's own catch reports it.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlCellType
    {
        xlCellTypeLastCell = 11
    }
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51
    }
    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3
    }
    public interface Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        void Quit();
    }
    public interface Workbooks
    {
        Workbook Add(object Template);
    }
    public interface Workbook
    {
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
        void Close(object SaveChanges);
    }
    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Before = null, object After = null, object Count = null, object Type = null);
    }
    /// <summary>
    /// The COM indexed property Worksheet.Range[Cell1, Cell2].
    /// </summary>
    public interface RangeIndexer
    {
        Range this[object Cell1, object Cell2] { get; }
    }
    public interface Worksheet
    {
        string Name { get; set; }
        int Index { get; }
        bool DisplayRightToLeft { get; set; }
        Range Cells { get; }
        Range UsedRange { get; }
        RangeIndexer Range { get; }
        void Activate();
        void Select(object Replace);
    }
    public interface Range
    {
        int Row { get; }
        int Column { get; }
        object this[object RowIndex, object ColumnIndex] { get; set; }
        Range SpecialCells(XlCellType Type, object Value);
        object get_Value(object RangeValueDataType);
    }
}
