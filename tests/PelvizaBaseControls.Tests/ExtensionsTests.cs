/*
 * Checks the cell extension methods on three kinds of table (a DataTable, an NPOI spreadsheet
 * sheet and a Word table) and the spreadsheet column-name helper. Each test builds its table in
 * memory, writes through the extensions and reads the values back. The tests fix what comes back
 * for empty text, blank cells and positions outside the table.
 */
using System;
using System.Data;
using System.IO;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using PelvizaBaseControls.Extensions;
using Xunit;

namespace PelvizaBaseControls.Tests;

public class ExtensionsTests
{
    [Fact]
    public void DataTableCells_EmptyTextClearsNumberColumnsAndRowsBeyondAreIgnored()
    {
        DataTable table = new();
        table.Columns.Add("text", typeof(string));
        table.Columns.Add("number", typeof(double));
        table.Rows.Add("x", 2.0);
        table.Rows.Add();

        // Arguments are column then row, so this targets the double cell that holds 2.0. The comma
        // is read as the decimal separator.
        table.SetTextCell(1, 0, "1,5");
        Assert.Equal(1.5, table.Rows[0][1]);
        table.SetTextCell(1, 0, "");
        Assert.Equal(DBNull.Value, table.Rows[0][1]);
        Assert.Equal("", table.GetTextCell(1, 0));
        // Text that is not a number also reads back as DBNull in a double column.
        table.SetTextCell(1, 0, "abc");
        Assert.Equal(DBNull.Value, table.Rows[0][1]);

        // Writes into the last row, which was added empty. In the string column the double 12.0
        // reads back as "12".
        table.SetTextCellLastRow(0, 12.0);
        Assert.Equal("12", table.GetTextCell("text", 1));
        // Row 5 does not exist, so the write adds no row.
        table.SetTextCell(0, 5, "beyond");
        Assert.Equal(2, table.Rows.Count);
        Assert.False(table.Rows[1][1].ValueToDouble(out _));
    }

    [Fact]
    public void SheetCells_ColumnFirstWithTypesBlanksAndMissingRows()
    {
        var sheet = new XSSFWorkbook().CreateSheet();
        // Values keep their type in the sheet, so a double reads back as a double and its type is
        // reported.
        sheet.SetTextCell(2, 3, 1.5);
        sheet.SetTextCell(0, 3, "text");
        sheet.SetTextCell(1, 3, DBNull.Value);

        Assert.Equal(1.5, sheet.GetTextCell(2, 3, out Type? type));
        Assert.Equal(typeof(double), type);
        Assert.Equal("text", sheet.GetTextCell(0, 3, out _));
        Assert.Null(sheet.GetTextCell(1, 3, out type));
        Assert.Null(type);
        // An unset column in an existing row and a row that was never created both read as null.
        Assert.Null(sheet.GetTextCell(2, 1, out _));
        Assert.Null(sheet.GetTextCell(9, 3, out _));
    }

    [Fact]
    public void WordTableCells_NullOutsideTheTable()
    {
        XWPFDocument document = new();
        document.CreateTable(2, 2).GetRow(1).GetCell(0).SetText("a");
        MemoryStream stream = new();
        document.Write(stream);
        // The document is saved and reopened so the table is read as it would be from a file.
        XWPFTable table = new XWPFDocument(new MemoryStream(stream.ToArray())).Tables[0];
        Assert.Equal("a", table.GetTextCell(0, 1));
        Assert.Equal("", table.GetTextCell(1, 1));
        // Outside the 2×2 table the result is null, while an empty cell inside it gives an empty
        // string.
        Assert.Null(table.GetTextCell(5, 1));
        Assert.Null(table.GetTextCell(0, 5));
    }

    /// <summary>
    /// Indexes are 1-based. 26 is Z and 27 rolls over to AA. AAA is at 703, because 26
    /// single-letter and 676 two-letter names come before it.
    /// </summary>
    [Theory]
    [InlineData(1, "A")]
    [InlineData(26, "Z")]
    [InlineData(27, "AA")]
    [InlineData(52, "AZ")]
    [InlineData(703, "AAA")]
    public void ExcelColumnName(int index, string name) =>
        Assert.Equal(name, ExtensionsExcel.GetExcelColumnNameIndexOf(index));
}
