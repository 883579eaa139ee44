/*
 * A user control whose settings are Avalonia styled properties. Values are stored by the property
 * system rather than in fields, so markup, styles and parent controls can bind to or style them.
 * The constructor loads the paired XAML layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Controls.PropertyGrid;
using Eremex.AvaloniaUI.Themes.DeltaDesign;
using PelvizaBaseControls;
using PelvizaBaseControls.Editors;

namespace GarlaRel;

public partial class ScaleAxisY : UserControl
{
	/// <summary>
	/// The default of 65 holds until a local value, style or binding replaces it. The wrapper
	/// property below reads and writes through GetValue and SetValue.
	/// </summary>
	public static readonly StyledProperty<double> WidthLabelProperty =
		AvaloniaProperty.Register<ScaleAxisY, double>(nameof(WidthLabel), 65);
	public double WidthLabel
	{
		get { return GetValue(WidthLabelProperty); }
		set { SetValue(WidthLabelProperty, value); }
	}

	/// <summary>
	/// The default of 200 applies when nothing else sets this value.
	/// </summary>
	public static readonly StyledProperty<double> WidthSetValueProperty =
		AvaloniaProperty.Register<ScaleAxisY, double>(nameof(WidthSetValue), 200);
	public double WidthSetValue
	{
		get { return GetValue(WidthSetValueProperty); }
		set { SetValue(WidthSetValueProperty, value); }
	}

	/// <summary>
	/// This defaults to true, so auto-scaling is on unless it is set to false.
	/// </summary>
	public static readonly StyledProperty<bool> IsAutoScaleYProperty =
		AvaloniaProperty.Register<ScaleAxisY, bool>(nameof(IsAutoScaleY), true);
	public bool IsAutoScaleY
	{
		get { return GetValue(IsAutoScaleYProperty); }
		set { SetValue(IsAutoScaleYProperty, value); }
	}

	/// <summary>
	/// Both TopRange and BottomRange default to 0.
	/// </summary>
	public static readonly StyledProperty<double> TopRangeProperty =
		AvaloniaProperty.Register<ScaleAxisY, double>(nameof(TopRange), 0);
	public double TopRange
	{
		get { return GetValue(TopRangeProperty); }
		set { SetValue(TopRangeProperty, value); }
	}

	public static readonly StyledProperty<double> BottomRangeProperty =
		AvaloniaProperty.Register<ScaleAxisY, double>(nameof(BottomRange), 0);
	public double BottomRange
	{
		get { return GetValue(BottomRangeProperty); }
		set { SetValue(BottomRangeProperty, value); }
	}

	/// <summary>
	/// Suffix and Label default to an empty string rather than null.
	/// </summary>
	public static readonly StyledProperty<string> SuffixProperty =
		AvaloniaProperty.Register<ScaleAxisY, string>(nameof(Suffix), "");
	public string Suffix
	{
		get { return GetValue(SuffixProperty); }
		set { SetValue(SuffixProperty, value); }
	}

	public static readonly StyledProperty<string> LabelProperty =
		AvaloniaProperty.Register<ScaleAxisY, string>(nameof(Label), "");
	public string Label
	{
		get { return GetValue(LabelProperty); }
		set { SetValue(LabelProperty, value); }
	}


	/// <summary>
	/// InitializeComponent loads the XAML, and it must run before any named child element of the
	/// markup can be used.
	/// </summary>
	public ScaleAxisY()
	{
		InitializeComponent();
	}
}
