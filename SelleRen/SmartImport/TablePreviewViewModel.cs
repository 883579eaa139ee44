/*
 * Holds the preview DataTable and a view model for each of its columns, in the same order; each
 * AddColumn creates the DataColumn and its wrapper together.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls.Extensions;

namespace SelleRen.SmartImport;

public partial class TablePreviewViewModel: ObservableObject
{
    [ObservableProperty]
    private DataTable _dataTable;

    [ObservableProperty]
    private ObservableCollection<ColumnTablePreviewViewModel> columns;

    public TablePreviewViewModel()
    {
        DataTable = new DataTable();
        Columns = new ObservableCollection<ColumnTablePreviewViewModel>();
    }

    public ColumnTablePreviewViewModel AddColumn(string name, string header, Type dataType)
    {
        // DataTable.Columns.Add throws DuplicateNameException when the name is already in the
        // table.
        ColumnTablePreviewViewModel columnVM = new(DataTable.Columns.Add(name, dataType), header);
        Columns.Add(columnVM);
        return columnVM;
    }
    
    public ColumnTablePreviewViewModel AddColumn(ColumnPreview column)
    {
        ColumnTablePreviewViewModel columnVM = new(DataTable.Columns.Add(column.ColumnName, column.DataType),column.Header);
        Columns.Add(columnVM);
        return columnVM;
    }

    public ColumnTablePreviewViewModel AddEmptyColumn()
    {
        // The name comes from the column count before adding, e.g. empty2 when two columns exist;
        // the IsEmpty flag lets the grid template hide its header.
        ColumnTablePreviewViewModel columnVM = new(DataTable.Columns.Add("empty" + DataTable.Columns.Count), "");
        columnVM.IsEmpty = true;
        Columns.Add(columnVM);
        return columnVM;
    }
    
    public void RemoveEmptyRows()
    {
        
    }

    public void RemoveColumn(ColumnTablePreviewViewModel column)
    {
        // The DataColumn is found by its name, and then its wrapper is dropped from Columns.
        DataTable.Columns.Remove(column.Column.ColumnName);
        Columns.Remove(column);
    }
}
