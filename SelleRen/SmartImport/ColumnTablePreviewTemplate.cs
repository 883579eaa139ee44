/*
 * Builds a grid column for a ColumnTablePreviewViewModel: its header binds to Header and shows as
 * bold, centred, wrapping text, and FieldName ties it to the DataTable column of that name.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Eremex.AvaloniaUI.Controls.DataGrid;

namespace SelleRen.SmartImport;

public class ColumnTablePreviewTemplate : ITemplate<object, GridColumn>
{
    #pragma warning disable
    public GridColumn Build(object param)
    {
        // A direct cast, so any other type throws, while null passes and yields a column with an
        // empty FieldName.
        var columnVM = (ColumnTablePreviewViewModel) param;
        DataTemplate headerTemplate = new()
        {
            Content = new System.Func<System.IServiceProvider, object>((_) =>
            {
                var textBlock = new TextBlock();
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.FontWeight = FontWeight.Bold;
                textBlock.TextWrapping = TextWrapping.Wrap;
                // An empty path binds the text to the header content itself, which is the value
                // supplied by the Header binding below.
                textBlock[!TextBlock.TextProperty] = new Binding("");
                return new TemplateResult<Control>(textBlock, null);
            })
        };
        GridColumn result = new() {
            [!GridColumn.HeaderProperty]  =  new Binding("Header"),
            HeaderTemplate = headerTemplate,
            HeaderVerticalAlignment = VerticalAlignment.Stretch,
            HeaderHorizontalAlignment = HorizontalAlignment.Stretch,
            Width = Avalonia.Controls.GridLength.Star,
            FieldName = columnVM?.Column.ColumnName ?? ""};
        if (columnVM == null) { return result;}
        // Placeholder columns made by AddEmptyColumn are flagged so that their header is hidden.
        if (columnVM.IsEmpty) { DataGridHelper.SetHideHeader(result, true);}

        return result;
    }
}
