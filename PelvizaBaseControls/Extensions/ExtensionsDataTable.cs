using System;
using System.Data;

namespace PelvizaBaseControls.Extensions;

/// <summary>
/// Cell access of a DataTable by column and row, as text.
/// </summary>
public static class ExtensionsDataTable
{
    /// <summary>The cell as text; empty text for a null or DBNull cell.</summary>
    public static string GetTextCell(this DataTable table, int column, int row) =>
        ToText(table.Rows[row][column]);

    /// <summary>The cell of the named column as text; empty text for a null or DBNull cell.</summary>
    public static string GetTextCell(this DataTable table, string columnName, int row) =>
        ToText(table.Rows[row][columnName]);

    /// <summary>The cell of the column as text; empty text for a null or DBNull cell.</summary>
    public static string GetTextCell(this DataTable table, DataColumn column, int row) =>
        ToText(table.Rows[row][column]);

    /// <summary>
    /// Writes a cell. Text columns get the value as text. Other columns get DBNull for null, DBNull
    /// or empty text, and otherwise the value converted to the column type (a number column also
    /// takes "1,5"); a value that does not convert leaves DBNull. A row beyond the table is ignored.
    /// </summary>
    public static void SetTextCell(this DataTable table, int column, int row, object? value)
    {
        if (row < 0 || row >= table.Rows.Count)
            return;
        DataColumn dataColumn = table.Columns[column];
        table.Rows[row][dataColumn] = ToColumnValue(dataColumn, value);
    }

    /// <summary>Writes a cell of the last row, as <see cref="SetTextCell"/> does.</summary>
    public static void SetTextCellLastRow(this DataTable table, int column, object? value) =>
        table.SetTextCell(column, table.Rows.Count - 1, value);

    /// <summary>Same rules as <see cref="Tools.ValueToDouble"/>.</summary>
    public static bool ValueToDouble(this object value, out double result) => Tools.ValueToDouble(value, out result);

    private static string ToText(object? value) => value is null or DBNull ? "" : value.ToString() ?? "";

    private static object ToColumnValue(DataColumn column, object? value)
    {
        if (column.DataType == typeof(string))
            return value is null or DBNull ? DBNull.Value : ToText(value);
        if (value is null or DBNull || value is string { Length: 0 })
            return DBNull.Value;
        if (column.DataType == typeof(double))
            return Tools.ValueToDouble(value, out double number) ? number : DBNull.Value;
        try
        {
            return Convert.ChangeType(value, column.DataType, System.Globalization.CultureInfo.CurrentCulture);
        }
        catch (Exception)
        {
            return DBNull.Value;
        }
    }
}
