/*
 * Wraps one DataTable column together with the grid column that displays it, keeping the two in
 * step. Observable properties raise change callbacks that copy sort direction, sort index,
 * visibility, editability, caption and column name onto the DataColumn or GridColumn. Fluent Set
 * methods return the same instance, so setup calls can be chained. The header text can be
 * assembled from prefix, body and suffix parts through a replaceable UpdateName delegate.
 * Delegates for listing and checking object values let owning code supply cell choices without
 * subclassing.
 */
using Avalonia.Media;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Controls.DataGrid;
using Avalonia.Markup.Xaml.Templates;
using System.Threading.Tasks;

namespace SelleRen;

public partial class ColumnTableDataViewModel : ObservableObject
{
    public DataColumn DataTableColumn = new DataColumn();
    public GridColumn DataGridColumn = new GridColumn();

    public DataTemplate CellTemplate;
    public BaseEditorProperties EditorProperties;

    [ObservableProperty] private ListSortDirection? sortDirection;
    [ObservableProperty] private int sortIndex=-1;

    [ObservableProperty] private bool isVisible = true;
    [ObservableProperty] private bool allowEditing = true;
    
    [ObservableProperty] private SolidColorBrush colorBrush;
    
    [ObservableProperty] private TypeCustomColumn typeColumn;
    
    #region свойства выбора элемнета ObjectItem в ячейке

    [ObservableProperty] private string objectDisplayMember = "";
    [ObservableProperty] private string objectValueMember = "";

    /// <summary>
    /// The default returns the incoming value unchanged as an already completed task; owners can
    /// replace it to check or convert an imported value asynchronously.
    /// </summary>
    public Func<object, Task<object>> CheckImportObject=(value)=> Task.FromResult<object>(value);

    #endregion

    [ObservableProperty] private string header ;
    
    [ObservableProperty] private string tag;
    [ObservableProperty] private string toolTip = "";

    /// <summary>
    /// The default yields null, so ListObjects returns null until owning code supplies a source.
    /// </summary>
    [ObservableProperty] private Func<ObservableCollection<object>> getListObjects = () => null;

    public ColumnTableDataViewModel(DataColumn dataTableColumn)
    {
        DataTableColumn = dataTableColumn;
        // Setting Header and Tag here runs their change callbacks, which write the same caption
        // and name back to the DataColumn, so the view model starts out matching it.
        Header = dataTableColumn.Caption;
        Tag = dataTableColumn.ColumnName;
    }

    partial void OnSortDirectionChanging(ListSortDirection? value)
    {
    }

    /// <summary>
    /// Skips the copy when there is no grid column; a null direction is passed through as is.
    /// </summary>
    partial void OnSortDirectionChanged(ListSortDirection? value)
    {
        if (DataGridColumn == null) return;
        DataGridColumn.SortDirection = value;
    }

    partial void OnSortIndexChanging(int value)
    {
    }

    partial void OnSortIndexChanged(int value)
    {
        if (DataGridColumn == null) return;
        DataGridColumn.SortIndex = value;
    }

    partial void OnIsVisibleChanged(bool value)
    {
        DataGridColumn.IsVisible = value;
    }

    partial void OnAllowEditingChanged(bool value)
    {
        if (DataGridColumn == null) return;
        DataGridColumn.AllowEditing = value;
        // Editing and ReadOnly are kept opposite: allowing editing clears ReadOnly on the
        // DataColumn, and disallowing it sets ReadOnly.
        DataTableColumn.ReadOnly = !value;
    }

    partial void OnHeaderChanged(string value)
    {
        // Every header change, including those from the prefix, body and suffix setters, becomes
        // the DataColumn caption.
        DataTableColumn.Caption = value;
    }

    partial void OnTagChanged(string value)
    {
        // Renames the DataColumn itself; the owning DataTable throws if another column in it
        // already has this name.
        DataTableColumn.ColumnName = value;
    }

    public ColumnTableDataViewModel SetColor(Color color)
    {
        // Returns this so calls such as SetColor(...).SetType(...) can be chained.
        ColorBrush = new SolidColorBrush() { Color = color };
        return this;
    }

    public ColumnTableDataViewModel SetType(Type type)
    {
        // A DataTable rejects a type change once the column already holds data.
        DataTableColumn.DataType = type;
        return this;
    }

    public ColumnTableDataViewModel SetToolTip(string toolTip)
    {
        ToolTip = toolTip;
        return this;
    }

    public ColumnTableDataViewModel SetWidth(GridLength width)
    {
        this.width = width;
        DataGridColumn.Width = width;
        return this;
    }

    /// <summary>
    /// очищает ячейки в таблице
    /// </summary>
    public void Clear()
    {
        // Only acts when the column belongs to a table.
        var t = DataTableColumn.Table;
        if (t != null)
        {
            string val = null;
            // ReadOnly is lifted first because writing to a read-only column throws; afterwards it
            // is restored from AllowEditing, not from its previous value.
            DataTableColumn.ReadOnly = false;
            for (int i = 0; i < t.Rows.Count; i++)
            {
                // SetField stores a null value as DBNull, so each cell becomes empty.
                t.Rows[i].SetField(DataTableColumn, val);
            }
            DataTableColumn.ReadOnly = !AllowEditing;
        }
    }

    #region свойства ячейки/

    private GridLength? width = GridLength.Star;

    public ObservableCollection<object> ListObjects
    {
        get
        {
            // The delegate is called on every read, so each access can return a fresh collection.
            return GetListObjects();
        }
    }
    /// <summary>
    /// метка суффикса в заголовке
    /// </summary>
    private string suffixName = "";

    private string prefixName = "";

    public void SetSuffixName(string suffix)
    {
        suffixName = suffix;
        // The whole header is rebuilt from all three parts, so changing one part keeps the other
        // two.
        Header=UpdateName(prefixName, bodyName, suffixName);
    }
    public void SetPrefixName(string prefix)
    {
        prefixName = prefix ;
        Header = UpdateName(prefixName, bodyName, suffixName);
    }
    /// <summary>
    /// метка тела в заголовке
    /// </summary>
    private string bodyName="";
    public void SetBodyName(string body)
    {
        bodyName = body;
        Header = UpdateName(prefixName, bodyName, suffixName);
    }

    /// <summary>
    /// Example: prefix "Total ", body "Price", suffix "rub" gives "Total Price, rub"; with an empty
    /// suffix the comma is dropped and the result is "Total Price".
    /// </summary>
    public static string UpdateNameDefault(string prefix,string body, string suffix) => prefix + body + (suffix == string.Empty ? "" : ", ") + suffix;   

    /// <summary>
    /// The setters always build the header through this field, so assigning another function
    /// changes how every header is laid out.
    /// </summary>
    public Func<string,string,string, string> UpdateName = UpdateNameDefault;

    #endregion

    #region устранить заголовок

    public void SetHeader(string value)
    {
        // The caption is written before the null check, so without a grid column only the
        // DataColumn changes and Header keeps its old value; otherwise setting Header runs
        // OnHeaderChanged, which writes the same caption again.
        DataTableColumn.Caption = value;
        if (DataGridColumn == null) return;
        DataGridColumn.Header = value;
        Header = value;
    }

    #endregion
}
