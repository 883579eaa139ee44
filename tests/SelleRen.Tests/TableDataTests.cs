/*
 * Tests TableDataViewModel: importing xlsx, docx and text files through the smart-import dialog,
 * applying a DataTable with SetDataTable, exporting to xlsx, the editable row and row filters.
 * Each instance makes its own temporary folder for the files it writes and deletes it in Dispose.
 * ImportThroughDialog follows the import path in two steps. SmartImportToDataTable opens the
 * dialog and returns a task that completes when the dialog closes, and SetDataTable then writes
 * the chosen table into the view model's columns. AssertRows checks values by column then row
 * index and counts the editable row kept at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Eremex.AvaloniaUI.Controls.DataGrid;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using PelvizaBaseControls.MessageBox;
using SelleRen.SmartImport;
using Xunit;

namespace SelleRen.Tests;

public class TableDataTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and files never
    /// collide.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("sellren").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Two visible columns; imported columns land in them in order.
    /// </summary>
    private static TableDataViewModel NewTable()
    {
        TableDataViewModel vm = new();
        vm.AddColumn("f", "Частота");
        vm.AddColumn("u", "Уровень");
        // Rows may be added by an import only to a table with the editable row.
        vm.AllowEditableRow = true;
        return vm;
    }

    /// <summary>
    /// Imports the file as ImportData does: the smart-import dialog is shown, edited by
    /// <paramref name="edit"/> and closed with OK, and its table is applied.
    /// </summary>
    private static async Task ImportThroughDialog(TableDataViewModel vm, string path,
        Action<SettingsSmartImport>? edit = null)
    {
        MessageBoxWindow? window = null;
        using IDisposable sub = Control.LoadedEvent.AddClassHandler<MessageBoxWindow>((w, _) => window = w);
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read);
        // The task stays pending while the dialog is open. Running the queued jobs loads the
        // dialog so the Loaded handler captures it.
        Task<DataTable?> task = vm.SmartImportToDataTable(stream);
        Dispatcher.UIThread.RunJobs();
        Assert.NotNull(window);
        // The dialog's settings object is the DataContext of its SettingsSmartImportView.
        SettingsSmartImport settings = (SettingsSmartImport)window!.GetVisualDescendants()
            .OfType<SettingsSmartImportView>().First().DataContext!;
        edit?.Invoke(settings);
        // OK closes the dialog and completes the import task with the chosen table, which
        // SetDataTable must accept.
        window.FindControl<Button>("buttonOk")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(await vm.SetDataTable(await task));
    }

    /// <summary>
    /// GetValueCellDouble takes the column first, then the row.
    /// </summary>
    private static void AssertRows(TableDataViewModel vm, params double[][] rows)
    {
        Assert.Equal(rows.Length + 1, vm.Count); // the editable row stays last
        for (int i = 0; i < rows.Length; i++)
            for (int j = 0; j < rows[i].Length; j++)
                Assert.Equal(rows[i][j], vm.GetValueCellDouble(j, i));
    }

    [AvaloniaFact]
    public async Task Xlsx_IsImportedBelowItsHeaderRow()
    {
        // One text header row, then two rows of numeric cells. Doubles are written as numeric
        // cells and text as string cells.
        string path = Path.Combine(dir, "data.xlsx");
        XSSFWorkbook book = new();
        var sheet = book.CreateSheet("Лист");
        object[][] cells = [["Частота", "Уровень"], [100.0, -20.5], [200.0, -30.0]];
        for (int i = 0; i < cells.Length; i++)
        {
            var row = sheet.CreateRow(i);
            for (int j = 0; j < 2; j++)
            {
                if (cells[i][j] is double d) row.CreateCell(j).SetCellValue(d);
                else row.CreateCell(j).SetCellValue((string)cells[i][j]);
            }
        }
        using (FileStream fs = File.Create(path)) book.Write(fs);

        TableDataViewModel vm = NewTable();
        // Marking header rows makes the import skip the caption row, so only the two numeric rows
        // arrive.
        await ImportThroughDialog(vm, path, s => s.SelectedTableFromFile.IsRowsHeaders = true);

        AssertRows(vm, [100, -20.5], [200, -30]);
    }

    [AvaloniaFact]
    public async Task Docx_TableIsImported()
    {
        string path = Path.Combine(dir, "data.docx");
        XWPFDocument doc = new();
        // A paragraph comes before the table; it does not become a row.
        doc.CreateParagraph().CreateRun().SetText("Таблица 1");
        XWPFTable table = doc.CreateTable(2, 2);
        // The comma decimals in the cells come back as 1.5 and 2.5.
        string[][] cells = [["10", "1,5"], ["20", "2,5"]];
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
                table.GetRow(i).GetCell(j).SetText(cells[i][j]);
        using (FileStream fs = File.Create(path)) doc.Write(fs);

        TableDataViewModel vm = NewTable();
        await ImportThroughDialog(vm, path);

        AssertRows(vm, [10, 1.5], [20, 2.5]);
    }

    [AvaloniaFact]
    public async Task Text_ChangedColumnSeparatorReachesThePreview_AndTextInANumberColumnIsDropped()
    {
        string path = Path.Combine(dir, "data.txt");
        // The file is comma-separated, and choosing the comma as column separator splits each line
        // into two cells in the preview.
        File.WriteAllText(path, "1,10\nx,20\n");

        TableDataViewModel vm = NewTable();
        await ImportThroughDialog(vm, path, s =>
        {
            // The encoding choice is offered for text files.
            Assert.True(s.IsVisibleEncodingFile);
            s.SelectedSeparatorColumns = SeparatorFileViewModel.Comma;
        });

        // Two rows plus the editable row. The "x" in the number column becomes DBNull, while 20 in
        // the same row is kept.
        Assert.Equal(3, vm.Count);
        Assert.Equal(1, vm.GetValueCellDouble(0, 0));
        Assert.Equal(10, vm.GetValueCellDouble(1, 0));
        Assert.Equal(DBNull.Value, vm.GetValueCell(0, 1));
        Assert.Equal(20, vm.GetValueCellDouble(1, 1));
    }

    [AvaloniaFact]
    public async Task Text_MoreHeaderRowsThanRowsImportNothing_AndAClearedSelectionImportsEveryRow()
    {
        string path = Path.Combine(dir, "data.txt");
        File.WriteAllText(path, "1\t10\n");
        TableDataViewModel vm = NewTable();
        await ImportThroughDialog(vm, path, s =>
        {
            // Three header rows against a one-line file leave nothing to import, so only the
            // editable row remains.
            s.SelectedTableFromFile.CountRowsHeaders = 3;
            s.SelectedTableFromFile.IsRowsHeaders = true;
        });
        AssertRows(vm);

        File.WriteAllText(path, "1\t10\n2\t20\n3\t30\n");
        await ImportThroughDialog(vm, path, s =>
        {
            TableFromFileViewModel table = s.SelectedTableFromFile;
            // Selecting rows 0 and 2 narrows the preview to those two rows. Clearing the selection
            // restores every row, so all three are imported.
            table.SelectedRows.Add(table.DataTableView.DefaultView[0]);
            table.SelectedRows.Add(table.DataTableView.DefaultView[2]);
            Assert.Equal(2, s.DataTablePreview.DataTable.Rows.Count);
            table.SelectedRows.Clear();
        });
        AssertRows(vm, [1, 10], [2, 20], [3, 30]);
    }

    [Fact]
    public async Task SetDataTable_SkipsHiddenColumns_AndARejectedListValueEndsTheUpdate()
    {
        // Hidden columns are passed over, so the two incoming columns go to the visible columns at
        // indexes 2 and 3.
        TableDataViewModel vm = new();
        vm.AddColumn("h1", "Скрытый 1").IsVisible = false;
        vm.AddColumn("h2", "Скрытый 2").IsVisible = false;
        vm.AddColumn("f", "Частота");
        vm.AddColumn("u", "Уровень");
        DataTable data = new();
        data.Columns.Add("a");
        data.Columns.Add("b");
        data.Rows.Add("100", "-20");
        Assert.True(await vm.SetDataTable(data));
        Assert.Equal(100, vm.GetValueCellDouble(2, 0));
        Assert.Equal(-20, vm.GetValueCellDouble(3, 0));

        TableDataViewModel list = new();
        // A read-only list column whose import check returns null for the incoming value.
        ColumnTableDataViewModel kind = list.AddColumn("kind", "Тип", TypeCustomColumn.ListObject);
        kind.DataTableColumn.ReadOnly = true;
        kind.CheckImportObject = _ => Task.FromResult<object>(null!);
        int updates = 0;
        // The counter returns to zero only if the begin and end calls balance.
        list.BeginDataUpdate = () => updates++;
        list.EndDataUpdate = () => updates--;
        DataTable named = new();
        named.Columns.Add("kind");
        named.Rows.Add("нет в списке");
        // Both import entry points must return false on the rejected value, leave editing off,
        // balance the update calls and keep the column read-only.
        foreach (Func<DataTable, Task<bool>> import in new Func<DataTable, Task<bool>>[] { list.SetDataTable, list.SetDataTableOnlyContainsColumns })
        {
            Assert.False(await import(named));
            Assert.False(list.IsEditing);
            Assert.Equal(0, updates);
            Assert.True(kind.DataTableColumn.ReadOnly);
        }
    }

    [AvaloniaFact]
    public async Task DroppedFile_CancelledDialog_ImportsNothingAndShowsNoError()
    {
        string path = Path.Combine(dir, "data.txt");
        File.WriteAllText(path, "1\t2\n");
        TableDataViewModel vm = NewTable();
        // The view is shown in a window so its storage provider can turn the path into a storage
        // file for the drop.
        TableDataView view = new() { DataContext = vm };
        Window window = new() { Content = view, Width = 600, Height = 400 };
        window.Show();
        List<MessageBoxWindow> boxes = [];
        using IDisposable sub = Control.LoadedEvent.AddClassHandler<MessageBoxWindow>((w, _) => boxes.Add(w));
        DataTransfer files = new();
        files.Add(DataTransferItem.CreateFile(await window.StorageProvider.TryGetFileFromPathAsync(path)));

        // Dropping the file on the view starts the import, which opens the import dialog as a
        // message box.
        view.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, files, view, new Point(), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        // Cancel closes the dialog; the checks below show no second box follows.
        Assert.Single(boxes).FindControl<Button>("buttonCancel")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();

        Assert.Single(boxes); // no import error follows the import dialog
        // Only the editable row remains.
        Assert.Equal(1, vm.Count);
        window.Close();
    }

    [Fact]
    public async Task ExportedXlsx_ReadsBackWithCaptionsAndValues()
    {
        TableDataViewModel vm = NewTable();
        DataTable data = new();
        data.Columns.Add("a");
        data.Columns.Add("b");
        data.Rows.Add("100", "-20");
        data.Rows.Add("200", "-30");
        Assert.True(await vm.SetDataTable(data));

        string path = Path.Combine(dir, "out.xlsx");
        // ExportExcel reports success. Row 0 holds the column captions, and data starts at row 1.
        using (FileStream fs = File.Create(path)) Assert.True(vm.ExportExcel(fs));

        using FileStream read = File.OpenRead(path);
        var sheet = new XSSFWorkbook(read).GetSheetAt(0);
        Assert.Equal("Частота", sheet.GetRow(0).GetCell(0).ToString());
        Assert.Equal("Уровень", sheet.GetRow(0).GetCell(1).ToString());
        Assert.Equal(200, double.Parse(sheet.GetRow(2).GetCell(0).ToString()!));
        Assert.Equal(-20, double.Parse(sheet.GetRow(1).GetCell(1).ToString()!));
    }

    [Fact]
    public async Task EditableRow_StaysLastAfterImportAndClear()
    {
        TableDataViewModel vm = NewTable();
        DataTable data = new();
        data.Columns.Add("a");
        data.Rows.Add("5");
        await vm.SetDataTable(data);
        // One imported row plus the editable row.
        Assert.Equal(2, vm.Count);
        // With only a column given, the value goes into row 1, the editable row at that moment.
        vm.SetValueCell(vm.Columns[0], 7.0);
        Assert.Equal(7, vm.GetValueCellDouble(0, 1));

        // Clearing leaves only the editable row.
        vm.ClearDataCommand.Execute(null);
        Assert.Equal(1, vm.Count);
    }

    [AvaloniaFact]
    public void EnabledFilters_AllCount()
    {
        TableDataViewModel vm = NewTable();
        // Replaces the rows with six whose first cell runs 0 to 5.
        vm.Rows.Clear();
        for (int i = 0; i < 6; i++)
            vm.Rows.Add(i.ToString(), "0");
        TableDataView view = new() { DataContext = vm };
        Window window = new() { Content = view, Width = 600, Height = 400 };
        window.Show();
        DataGridControl grid = view.FindControl<DataGridControl>("dataGridControl")!;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(6, grid.VisibleRowCount);

        // Enabled filters combine, so only rows passing both (0 and 2) stay visible.
        FilterDataTable even = new(i => i % 2 == 0, vm);
        FilterDataTable small = new(i => i < 3, vm);
        vm.Filters.Add(even);
        vm.Filters.Add(small);
        even.IsEnabled = true;
        small.IsEnabled = true;
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(2, grid.VisibleRowCount);
        window.Close();
    }
}
