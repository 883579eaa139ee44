using System;
using NPOI.SS.UserModel;
using NPOI.XWPF.UserModel;
using ICell = NPOI.SS.UserModel.ICell;

namespace PelvizaBaseControls.Extensions;

/// <summary>
/// Cell access of NPOI sheets and Word tables by column and row (column first), and Excel column names.
/// </summary>
public static class ExtensionsExcel
{
    /// <summary>Excel column name of a one-based column number: 1 = "A", 26 = "Z", 27 = "AA".</summary>
    public static string GetExcelColumnNameIndexOf(int index)
    {
        string name = "";
        for (int n = index; n > 0; n = (n - 1) / 26)
            name = (char)('A' + (n - 1) % 26) + name;
        return name;
    }

    /// <summary>
    /// The cell value (text, number, date or bool, formulas by their result) with its type;
    /// null for a missing row or cell, a blank or empty cell or an error.
    /// </summary>
    public static object? GetTextCell(this ISheet sheet, int column, int row, out Type? type)
    {
        ICell? cell = sheet.GetRow(row)?.GetCell(column);
        object? value = cell == null ? null : GetValue(cell, cell.CellType);
        type = value?.GetType();
        return value;
    }

    /// <summary>
    /// Writes a cell, creating the row and the cell when absent. Numbers are written as numbers,
    /// null and DBNull as a blank cell, anything else as text.
    /// </summary>
    public static void SetTextCell(this ISheet sheet, int column, int row, object? value)
    {
        IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
        ICell cell = sheetRow.GetCell(column) ?? sheetRow.CreateCell(column);
        switch (value)
        {
            case null or DBNull:
                cell.SetBlank();
                break;
            case bool flag:
                cell.SetCellValue(flag);
                break;
            case DateTime date:
                cell.SetCellValue(date);
                break;
            case string text:
                cell.SetCellValue(text);
                break;
            case IConvertible number when number.GetTypeCode() is >= TypeCode.SByte and <= TypeCode.Decimal:
                cell.SetCellValue(number.ToDouble(null));
                break;
            default:
                cell.SetCellValue(value.ToString());
                break;
        }
    }

    /// <summary>The cell text of a Word table; null when the row or the cell does not exist.</summary>
    public static string? GetTextCell(this XWPFTable table, int column, int row) =>
        table.GetRow(row)?.GetCell(column)?.GetText();

    private static object? GetValue(ICell cell, CellType type) => type switch
    {
        CellType.String => cell.StringCellValue is { Length: > 0 } text ? text : null,
        CellType.Numeric => DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue : cell.NumericCellValue,
        CellType.Boolean => cell.BooleanCellValue,
        CellType.Formula => GetValue(cell, cell.CachedFormulaResultType),
        _ => null
    };
}
