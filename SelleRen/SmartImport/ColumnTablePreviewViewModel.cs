/*
 * Wraps one DataColumn of the preview table with its display header and an IsEmpty flag, as
 * observable properties that a grid column can bind to.
 */
using System.Data;
using System.Data.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls.Extensions;

namespace SelleRen.SmartImport;

public partial class ColumnTablePreviewViewModel: ObservableObject
{
    [ObservableProperty]
    private DataColumn column;
    [ObservableProperty]
    private bool isEmpty = false;
    [ObservableProperty]
    private string header = "";

    public ColumnTablePreviewViewModel(DataColumn column, string header)
    {
        Column = column;
        Header = header;
    }
    
}
