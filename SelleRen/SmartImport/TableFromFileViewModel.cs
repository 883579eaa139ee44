/*
 * Keeps a table read from a file (DataTable) and a view copy (DataTableView) that leaves out the
 * header rows, plus a view model for each column. Columns go into both tables together under
 * matching names, and Update rebuilds the view's rows from the data. Any change to the selected
 * row indexes or to the header-row settings makes every column call its UpdatedIndex delegate,
 * which it gets from SettingsSmartImport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls.Extensions;

namespace SelleRen.SmartImport;

public partial class TableFromFileViewModel:ObservableObject
{
    [ObservableProperty]
    private ObservableCollection<ColumnTableFromFileViewModel> columns;
    
    private SettingsSmartImport SettingsSmartImport;
    
    [ObservableProperty]
    private DataTable _dataTable;

    [ObservableProperty]
    private DataTable _dataTableView;
    
    [ObservableProperty]
    private bool _isRowsHeaders;
    
    public void Update()
    {
        var startRow = 0;
        // Example: with 10 data rows, IsRowsHeaders on and CountRowsHeaders 2, startRow is 2, so
        // view row 0 shows data row 2 and the view ends up with 8 rows.
        var lastRow = DataTable.Rows.Count;
        if (IsRowsHeaders)
        {
            startRow+= CountRowsHeaders;
        }

        if (startRow < 0)
        {
            startRow = 0;
        }
        
        if (lastRow > DataTable.Rows.Count)
        {
            lastRow = DataTable.Rows.Count;
        }
        
        // More header rows than rows leave an empty view.
        int difference = int.Max(lastRow - startRow, 0);
        
        while (DataTableView.Rows.Count < difference)
        {
            DataTableView.Rows.Add();
        }

        // Surplus rows are dropped from the front, which does no harm because the loop below
        // overwrites every row's cells.
        while (DataTableView.Rows.Count > difference)
        {
            DataTableView.Rows.RemoveAt(0);
        }
        
        int y = 0;
        for (int row = startRow; row < lastRow; row++)
        {
            // Columns are matched by position, so both tables must hold the same columns in the
            // same order.
            for (int x = 0; x < DataTable.Columns.Count; x++)
            {
                DataTableView.SetTextCell(x, y, DataTable.GetTextCell(x, row));
            }

            y++;
        }
    }
    
    [ObservableProperty] 
    private string name = "";
    
    [ObservableProperty] 
    private int _countRowsHeaders = 1;
    
    [ObservableProperty] 
    private ObservableCollection<DataRowView> _selectedRows = new ObservableCollection<DataRowView>();
    public readonly ObservableCollection<int> IndexesSelectedRows = new ObservableCollection<int>();
    public TableFromFileViewModel(SettingsSmartImport settingsSmartImportViewModel)
    {
        SettingsSmartImport = settingsSmartImportViewModel;
        
        Columns = new();
        DataTable = new();
        DataTableView = new();
        IndexesSelectedRows = new ObservableCollection<int>();
        // Mirrors the selection as DataTableView row indexes, which are offset from DataTable by
        // the header rows. An emptied selection clears the indexes too.
        SelectedRows.CollectionChanged += (_, a) =>
        { 
            List<int> indexes = new();
            if (SelectedRows.Count >= 1)
            {
                foreach (var row in SelectedRows)
                {
                    try
                    {
                        // IndexOf gives -1 for a row that is not in the view, and rows whose
                        // lookup throws are left out.
                        int index = DataTableView.Rows.IndexOf(row.Row);
                        indexes.Add(index);
                    }
                    catch { }
                }
                
                // Removes indexes that are no longer selected, stepping back after each removal so
                // that the next element is not skipped.
                for (int i = 0; i < IndexesSelectedRows.Count; i++)
                {
                    if (!indexes.Contains(IndexesSelectedRows[i]))
                    {
                        IndexesSelectedRows.RemoveAt(i);
                        i--;
                    }
                }

                // Adds only new indexes, so no index is listed twice; each add or removal raises
                // its own change event.
                foreach (int index in indexes)
                {
                    if (!IndexesSelectedRows.Contains(index))
                    {
                        IndexesSelectedRows.Add(index);
                    }
                }
            }
            else
            {
                IndexesSelectedRows.Clear();
            }
            
        };
        
        // Every change to the index list, even a single step of the sync above, refreshes all
        // columns.
        IndexesSelectedRows.CollectionChanged += (_, a) =>
        {
            foreach (ColumnTableFromFileViewModel column in Columns)
            {
                column.UpdatedIndex(column.ColumnNumber, column.Column);
            }
        };
    }
    public ColumnTableFromFileViewModel AddColumn(string header)
    {
        // The view model wraps the view's DataColumn, and DataTable gets a column of the same
        // name; a name that is already used throws DuplicateNameException.
        DataColumn dataColumn = DataTableView.Columns.Add(header);
        
        DataTable.Columns.Add(header);
        ColumnTableFromFileViewModel column = new (dataColumn)
        {
            Header = header,
        };
        dataColumn.Caption = header;
        
        Columns.Add(column);
        // ColumnNumber counts from 1, so the first column added gets 1.
        column.ColumnNumber = Columns.Count;
        column.UpdatedIndex = SettingsSmartImport.UpdatedIndex;
        return column;
    }

    public ColumnTableFromFileViewModel AddEmptyColumn()
    {
        // Both names are built before the view column is added, so both tables get the same name,
        // e.g. empty3.
        DataTable.Columns.Add("empty" + DataTableView.Columns.Count);
        ColumnTableFromFileViewModel column = new(DataTableView.Columns.Add("empty" + DataTableView.Columns.Count));
        Columns.Add(column);
        column.IsEmpty = true;
        column.ColumnNumber = Columns.Count;
        column.UpdatedIndex = SettingsSmartImport.UpdatedIndex;
        return column;
    }

    public void RemoveColumn(ColumnTableFromFileViewModel column)
    {
        DataTableView.Columns.Remove(column.Column);
        DataTable.Columns.Remove(column.Column.ColumnName);
        Columns.Remove(column);
    }

    partial void OnIsRowsHeadersChanged(bool value)
    {
        // Changing the header rows changes which data row each view row shows, so the old
        // selection is dropped before the columns are refreshed.
        SelectedRows.Clear();
        IndexesSelectedRows.Clear();
        foreach (ColumnTableFromFileViewModel column in Columns)
        {
            column.UpdatedIndex(column.ColumnNumber, column.Column);
        }
    }

    partial void OnCountRowsHeadersChanged(int value)
    {
        SelectedRows.Clear();
        IndexesSelectedRows.Clear();
        foreach (ColumnTableFromFileViewModel column in Columns)
        {
            column.UpdatedIndex(column.ColumnNumber, column.Column);
        }
    }

    partial void OnSelectedRowsChanged(ObservableCollection<DataRowView> value)
    {
        // Runs only when a different collection is assigned to SelectedRows, not when its items
        // change.
        foreach (ColumnTableFromFileViewModel column in Columns)
        {
            column.UpdatedIndex(column.ColumnNumber, column.Column);
        }
    }
}
