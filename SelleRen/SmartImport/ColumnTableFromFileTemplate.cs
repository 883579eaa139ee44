/*
 * Builds a data grid column for one column read from a file. The header holds a bold, wrapped
 * title bound to Header and a check editor bound to IsImport. The field name comes from the
 * DataColumn's name and the position from ColumnNumber. Later changes to the column's VisibleIndex
 * are written back to ColumnNumber, which fires the view model's UpdatedIndex callback.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Eremex.AvaloniaUI.Controls.DataGrid;
using Eremex.AvaloniaUI.Controls.Editors;

namespace SelleRen.SmartImport;

public class ColumnTableFromFileTemplate : Avalonia.Controls.Templates.ITemplate<object, GridColumn>
{
	public GridColumn Build(object param)
	{
		// A param of another type makes this cast throw, while null passes through and is handled
		// further down.
		var columnVM = (ColumnTableFromFileViewModel)param;
		DataTemplate dataTemplate = new DataTemplate
		{
			Content = (Func<IServiceProvider, object>)((IServiceProvider _) =>
			{
				Avalonia.Controls.DockPanel dockPanel = new Avalonia.Controls.DockPanel
				{
					DataContext = param,
					Children =
					{
						new CheckEditor
						{
							Padding = new Thickness(0, 0, 0, 0),
							[!CheckEditor.IsCheckedProperty] = new Binding("IsImport"),
							[DockPanel.DockProperty] = Dock.Right,
							HorizontalAlignment = HorizontalAlignment.Right,
							VerticalAlignment = VerticalAlignment.Top
						},
						new TextBlock
						{
							HorizontalAlignment = HorizontalAlignment.Center,
							VerticalAlignment = VerticalAlignment.Center,
							FontWeight = FontWeight.Bold,
							TextWrapping = TextWrapping.Wrap,
							[!TextBlock.TextProperty] = new Binding("Header")
						}
					}
				};
				return new Avalonia.Controls.Templates.TemplateResult<Avalonia.Controls.Control>(dockPanel, null);
			})
		};
		GridColumn gridColumn = new GridColumn
		{
			HeaderTemplate = dataTemplate,
			HeaderVerticalAlignment = VerticalAlignment.Stretch,
			HeaderHorizontalAlignment = HorizontalAlignment.Stretch,
			Width = Avalonia.Controls.GridLength.Star,
			VisibleIndex = 0,
			FieldName = columnVM?.Column?.ColumnName ?? ""
		};
		// With a null param, the column keeps index 0 and an empty field name, and nothing is
		// wired back.
		if (columnVM is null) return gridColumn;
		
		// The default ColumnNumber of -1 means no position is set, so only non-negative values
		// override the initial index 0.
		if (columnVM.ColumnNumber >= 0)
		{
			gridColumn.VisibleIndex = columnVM.ColumnNumber;
		}

		// This handler is attached after the initial index is set, so that assignment is not
		// echoed back.
		gridColumn.PropertyChanged += (s, a) =>
		{
			if (a.Property.Name == nameof(gridColumn.VisibleIndex))
			{
				columnVM.ColumnNumber = gridColumn.VisibleIndex;
			}
		};
		
		// A new view model with ColumnNumber -1 keeps index 0, so ColumnNumber becomes 0 and
		// UpdatedIndex fires with 0. An existing 0 is an unchanged value and raises no callback.
		if (gridColumn.VisibleIndex is 0)
		{
			columnVM.ColumnNumber = gridColumn.VisibleIndex;
		}
		
		if (columnVM.IsEmpty)
		{
			DataGridHelper.SetHideHeader(gridColumn, true);
		}
		return gridColumn;
	}
}
