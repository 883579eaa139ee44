/*
 * Holds one filter predicate over an int for a TableDataViewModel, with an on/off switch; every
 * assignment to IsEnabled, even of the same value, calls the table's Update.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelleRen;

public class FilterDataTable : ObservableObject
{
    private bool _isEnabled;
    public Func<int, bool> FuncFilter { get; private set; }

    private TableDataViewModel TableData;

    public bool IsEnabled
    {
        get => _isEnabled;
        set { IsEnableChanged(value); }
    }

    private void IsEnableChanged(bool value)
    {
        _isEnabled = value;
        TableData.Update();
    }

    public FilterDataTable(Func<int, bool> func, TableDataViewModel tableData)
    {
        // TableData is assigned before IsEnabled because the setter calls Update on it.
        TableData = tableData;
        IsEnabled = false;
        FuncFilter = func;
    }
}
