/*
 * Supplies Avalonia DataTemplates that build editor controls for grid cells. Each template's
 * content is a factory function, so every realized cell gets a new editor that stretches to fill
 * the cell and is bound two-way to the "Value" property of the cell's data context.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using PelvizaBaseControls.Editors;

namespace SelleRen
{
	/// <summary>
	/// Holds no state, and each call returns a new template, so callers can give each column its
	/// own margin or unit.
	/// </summary>
	public static class CellTemplates
	{
		/// <summary>
		/// Builds a fresh editor per cell; index sets the initial frequency unit, and margin
		/// defaults to 2 on every side when no thickness is given.
		/// </summary>
		public static DataTemplate SpinFrequencyEditorCellTemplate(int index = 2, Thickness? thickness = null) => new()
		{
			Content = new Func<IServiceProvider, object>(_ => new TemplateResult<Control>(new SpinFrequencyEditor
			{
				Margin = thickness ?? new Thickness(2),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				SelectedIndexUnit = index,
				[!SpinFrequencyEditor.ValueProperty] = new Avalonia.Data.Binding("Value") { Mode = Avalonia.Data.BindingMode.TwoWay }
			}, null))
		};

		/// <summary>
		/// Builds the same cell editor as the frequency version but without a unit index. The
		/// service provider argument is ignored, and the TemplateResult is created with a null name
		/// scope.
		/// </summary>
		public static DataTemplate SpinEditorCellTemplate(Thickness? thickness = null) => new()
		{
			Content = new Func<IServiceProvider, object>(_ => new TemplateResult<Control>(new SpinEditor
			{
				Margin = thickness ?? new Thickness(2),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				[!SpinEditor.ValueProperty] = new Avalonia.Data.Binding("Value") { Mode = Avalonia.Data.BindingMode.TwoWay }
			}, null))
		};
	}
}
