/*
 * Turns a column view model into a configured grid column, for use as the grid's column template.
 * Tooltip, editing and visibility are bound by property name to the column's data context, with
 * editing and visibility two-way. The header is a bold, wrapping text block bound to the view
 * model itself. Caption, field name, sort settings, cell template and editor settings are copied
 * once at build time, and the finished column is stored back on the view model.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using CommunityToolkit.Mvvm.Messaging;
using Eremex.AvaloniaUI.Controls.DataControl;
using Eremex.AvaloniaUI.Controls.DataGrid;
using Eremex.AvaloniaUI.Controls.Editors;

namespace SelleRen;



public class ColumnTableDataTemplate : ITemplate<object, GridColumn>
{

    public GridColumn Build(object param)
    {
        // A param of any other type throws here; a null param passes the cast and fails at the
        // first member access.
        ColumnTableDataViewModel customColumn = (ColumnTableDataViewModel)param;
        GridColumn column = new GridColumn()
        {
            [!ColumnBase.HeaderToolTipProperty] = new Avalonia.Data.Binding("ToolTip") { Mode = BindingMode.Default },
            [!ColumnBase.AllowEditingProperty] = new Binding("AllowEditing") { Mode = BindingMode.TwoWay },
            [!ColumnBase.IsVisibleProperty] = new Binding("IsVisible") { Mode = BindingMode.TwoWay }
        };
        var t = new DataTemplate()
        {
            Content = new Func<IServiceProvider, object>(_ => new TemplateResult<Control>(
                new Func<Control>(() =>
                {
                    // Created inside the content factory, so every template build produces a fresh
                    // header block.
                    var header =
                        new TextBlock
                        {
                        };
                    // Setting the data context explicitly makes the header's bindings resolve
                    // against this view model rather than the grid's header context.
                    header.DataContext = customColumn;
                    header.TextAlignment = Avalonia.Media.TextAlignment.Center;
                    header.HorizontalAlignment = HorizontalAlignment.Stretch;
                    header.VerticalAlignment = VerticalAlignment.Stretch;
                    header[!ToolTip.TipProperty] = new Binding("ToolTip") { Mode = BindingMode.Default };
                    header.FontWeight = Avalonia.Media.FontWeight.Bold;
                    header.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
                    header[!TextBlock.TextProperty] = new Binding("Header") { Mode = BindingMode.Default };
                    // The brush is checked only at build time, so a brush assigned later never
                    // becomes bound.
                    if (customColumn.ColorBrush != null)
                        header[!TextBlock.ForegroundProperty] =
                            new Binding("ColorBrush") { Mode = BindingMode.Default };
                    return header;
                }).Invoke(),
                null))
        };

        column.HeaderTemplate = t;
        column.Header = customColumn.DataTableColumn.Caption;
        column.FieldName = customColumn.DataTableColumn.ColumnName;
        column.HeaderHorizontalAlignment = HorizontalAlignment.Stretch;
        // One star unit, so all star-sized columns share the free width equally.
        column.Width = new GridLength(1,GridUnitType.Star);
        column.SortDirection = customColumn.SortDirection;
        column.SortIndex = customColumn.SortIndex;
        column.SortMode = SortMode.Custom;

        if (customColumn.CellTemplate != null)
        {
            column.CellTemplate = customColumn.CellTemplate;
            // Immediate value posting is enabled only for columns that supply their own cell
            // template.
            column.AllowImmediateEditorValuePosting = true;
        }
        
        if (customColumn.EditorProperties != null)
        {
            column.EditorProperties = customColumn.EditorProperties;
        }

        // Runs after the copy above, so a list column's combo box replaces any editor properties
        // the view model supplied.
        if (customColumn.TypeColumn == TypeCustomColumn.ListObject)
        {
            column.EditorProperties = new ComboBoxEditorProperties()
            {
                [!ComboBoxEditorProperties.ItemsSourceProperty] = new Avalonia.Data.Binding("ListObjects") { Mode = Avalonia.Data.BindingMode.Default },
                [!ComboBoxEditorProperties.DisplayMemberProperty] =
                    new Binding("ObjectDisplayMember") { Mode = Avalonia.Data.BindingMode.Default },
                [!ComboBoxEditorProperties.ValueMemberProperty] = new Binding("ObjectValueMember") { Mode = Avalonia.Data.BindingMode.Default }
            };
        }
        // The view model keeps a reference to the column it produced; each Build overwrites it.
        customColumn.DataGridColumn = column;
            
        return column;
    }
}
