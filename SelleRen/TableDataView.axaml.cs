/*
 * Connects the grid to a TableDataViewModel held in DataContext. The view model supplies row
 * filters, cell-click actions, cell validation and the backing DataTable, and this view turns grid
 * events and keys into calls on it. Files dropped on the view or pasted with Ctrl+V go through
 * OpenSmartImport, which has the view model convert the file to a DataTable and install it. When
 * editable rows are allowed, Delete removes the focused row and Enter appends a blank row. Each
 * handler reads DataContext when it fires, so the view model can change at any time.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Input.Platform;
using Eremex.AvaloniaUI.Controls.DataGrid;
using PelvizaBaseControls;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelleRen;

public partial class TableDataView : UserControl
{
    public TableDataView()
    {
        InitializeComponent();

        // Drops only reach the DropEvent handler once AllowDrop is set on the control.
        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DropEvent, Drop);

        DataContextChanged += (s, a) =>
        {
            if (DataContext is TableDataViewModel vm)
            {
                // Gives the view model callbacks that bracket grid updates, so it can batch
                // changes to the grid's data between BeginDataUpdate and EndDataUpdate; they are
                // set only when the new context is a TableDataViewModel.
                vm.BeginDataUpdate = new(() =>
                {
                    dataGridControl.BeginDataUpdate();
                });
                vm.EndDataUpdate = new(() =>
                {
                    dataGridControl.EndDataUpdate();
                });
            }
        };

        // The handler only ever hides rows, so a row that no enabled filter rejects keeps the
        // visibility the grid gave it; SourceItemIndex is what each FuncFilter receives.
        dataGridControl.CustomRowFilter += (object? sender, DataGridCustomRowFilterEventArgs args) =>
        {
            if (sender is DataGridControl dataGridControl)
            {
                if (DataContext is TableDataViewModel viewModel)
                {
                    foreach (FilterDataTable item in viewModel.Filters)
                    {
                        // Every enabled filter counts: a row is shown only if all of them pass it.
                        if (item.IsEnabled && !item.FuncFilter(args.SourceItemIndex))
                        {
                            args.Visible = false;
                        }
                    }
                }
            }
        };

        dataGridControl.RowClick += async (object? sender, DataGridRowClickEventArgs args) =>
        {
            if (sender is DataGridControl && DataContext is TableDataViewModel vm)
            {
                // Each CellClick gets the focused column's field name, the clicked cell value, the
                // row index and the column's position in Columns. A null cell value triggers
                // nothing, and when both Action and ActionAsync are set, Action runs first.
                foreach (CellClick click in vm.CellClicks)
                {
                    if (dataGridControl.FocusedColumn != null && dataGridControl.FocusedColumn.FieldName != null)
                    {
                        object? value;
                        try
                        {
                            value = dataGridControl.GetCellValue(args.RowIndex, dataGridControl.FocusedColumn.FieldName);
                        }
                        catch
                        {
                            // A failed read leaves the whole handler, so CellClick entries after
                            // this one are skipped as well.
                            return;
                        }

                        if (value != null)
                        {
                            if (click.Action != null)
                            {
                                click.Action(new(dataGridControl.FocusedColumn.FieldName, value, args.RowIndex, dataGridControl.Columns.IndexOf(dataGridControl.FocusedColumn)));
                            }

                            if (click.ActionAsync != null)
                            {
                                await click.ActionAsync(new(dataGridControl.FocusedColumn.FieldName, value, args.RowIndex, dataGridControl.Columns.IndexOf(dataGridControl.FocusedColumn)));
                            }
                        }
                    }
                }
            }
        };

        dataGridControl.ValidateCellValue += (s, e) =>
        {
            if (DataContext is TableDataViewModel viewModel)
            {
                // ErrorContent takes whatever Validate returns for this edit.
                e.ErrorContent = viewModel.Validate(e);
            }
        };

        dataGridControl.CustomColumnSort += (object? s, DataGridCustomColumnSortEventArgs e) =>
        {
            // Nulls, and then values whose text is empty, sort after every other value, and two
            // such values compare equal; comparing "" with "7" gives 1, placing the empty cell
            // later in ascending order.
            if (e.Value1 == null && e.Value2 == null)
            {
                e.Result = 0;
            }
            else if (e.Value1 == null)
            {
                e.Result = 1;
            }
            else if (e.Value2 == null)
            {
                e.Result = -1;
            }
            else if (e.Value1.ToString() == string.Empty && e.Value2.ToString() == string.Empty)
            {
                e.Result = 0;
            }
            else if (e.Value1.ToString() == string.Empty)
            {
                e.Result = 1;
            }
            else if (e.Value2.ToString() == string.Empty)
            {
                e.Result = -1;
            }
            else if (Tools.ValueToDouble(e.Value1!, out double v1) && Tools.ValueToDouble(e.Value2!, out double v2))
            {
                if (v1 > v2)
                {
                    e.Result = 1;
                }
                else if (v1 < v2)
                {
                    e.Result = -1;
                }
                else if (v1 == v2)
                {
                    e.Result = 0;
                }
            }
        };

        dataGridControl.KeyUp += async (object? sender, KeyEventArgs args) =>
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+V does not match. Only the
            // first clipboard item is imported, and only if it is a file; any exception from the
            // import is swallowed.
            if (args.Key == Key.V && args.KeyModifiers == KeyModifiers.Control)
            {
                IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard != null)
                {
                    IEnumerable<IStorageItem>? data = await clipboard.TryGetFilesAsync();

                    if (data != null && data.Count() > 0)
                    {
                        if (data.First() is IStorageFile file)
                        {
                            try
                            {
                                await OpenSmartImport(file.Path.LocalPath);
                            }
                            catch { }
                        }
                    }
                }
            }
            if (args.Key == Key.Delete)
            {
                if (DataContext is TableDataViewModel viewModel)
                {
                    if (viewModel.AllowEditableRow)
                    {
                        if (dataGridControl.FocusedItem is DataRowView row)
                        {
                            // A table with one row keeps it: Delete removes the focused row only
                            // while two or more rows exist.
                            if (viewModel.DataTable.Rows.Count != 1)
                            {
                                int rowIndex = viewModel.DataTable.Rows.IndexOf(row.Row);
                                // IndexOf gives -1 when the focused row is not in this table's
                                // Rows, and then nothing is removed.
                                if (rowIndex < 0)
                                {
                                    return;
                                }
                                viewModel.DataTable.Rows.RemoveAt(rowIndex);
                            }

                        }
                    }
                }
            }
            else if (args.Key == Key.Enter)
            {
                if (DataContext is TableDataViewModel viewModel)
                {
                    if (viewModel.AllowEditableRow)
                    {
                        if (dataGridControl.FocusedItem is DataRowView row)
                        {
                            // Only the last two rows trigger this: with 5 rows, focused indices 3
                            // and 4 qualify. A blank row is added only when the current last row
                            // holds some non-null, non-empty value, so repeated Enter presses do
                            // not stack empty rows.
                            if (viewModel.DataTable.Rows.IndexOf(row.Row) >= viewModel.DataTable.Rows.Count - 2)
                            {
                                dataGridControl.BeginDataUpdate();
                                bool isEmptyRow = true;
                                for (int i = 0; i < viewModel.DataTable.Columns.Count; i++)
                                {
                                    object? value = viewModel.DataTable.Rows[viewModel.DataTable.Rows.Count - 1].ItemArray[i];

                                    if (value != null && value.ToString() != string.Empty)
                                    {
                                        isEmptyRow = false;
                                        break;
                                    }
                                }
                                dataGridControl.EndDataUpdate();

                                if (!isEmptyRow)
                                {
                                    dataGridControl.BeginDataUpdate();
                                    // Count before Add is the index the new row will take, so 5
                                    // rows gives index 5. Focus is tried inside the batch with
                                    // failures ignored, then set again after EndDataUpdate once
                                    // the row is in the grid.
                                    int rowIndex = viewModel.DataTable.Rows.Count;
                                    try
                                    {
                                        dataGridControl.FocusedRowIndex = rowIndex;
                                    }
                                    catch { }

                                    // An empty value array leaves every column of the new row at
                                    // its default.
                                    viewModel.DataTable.Rows.Add(new object[] { });
                                    dataGridControl.EndDataUpdate();

                                    dataGridControl.FocusedRowIndex = rowIndex;
                                }
                            }

                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// As with pasting, only the first dropped item is imported and import errors are ignored; the
    /// handler is async void to match the event signature.
    /// </summary>
    private async void Drop(object? sender, DragEventArgs e)
    {
        IEnumerable<IStorageItem>? data = e.DataTransfer.TryGetFiles();

        if (data != null && data.Count() > 0)
        {
            try
            {
                await OpenSmartImport(data.First().Path.LocalPath);
            }
            catch { }
        }
    }

    /// <summary>
    /// Opens the file, lets the view model convert it into a DataTable, then installs it, and shows
    /// the import error message when SetDataTable returns false. The using declaration keeps the
    /// stream open until both awaits finish. Nothing happens if the stream cannot be opened or
    /// DataContext is not a TableDataViewModel.
    /// </summary>
    private async Task OpenSmartImport(string path)
    {
        using FileStream? fileStream = FileTools.OpenFileStream(path, FileMode.Open);

        if (fileStream != null)
        {
            if (DataContext is TableDataViewModel viewModel)
            {
                DataTable table = await viewModel.SmartImportToDataTable(fileStream);
                // A null table means the dialog was cancelled: nothing is imported.
                if (table == null)
                    return;

                if (!await viewModel.SetDataTable(table))
                {
                    BaseMessages.ShowErrorImport();
                }
            }
        }
    }
}
