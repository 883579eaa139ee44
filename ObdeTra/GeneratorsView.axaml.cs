/*
 * A user control with two bindable boolean styled properties, one starting false and the other
 * true, read and written through Avalonia's property system.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Controls.PropertyGrid;

namespace ObdeTra;
public partial class GeneratorsView : UserControl
{
  /// <summary>
  /// Registered on GeneratorsView so styles and bindings can set it.
  /// </summary>
  public static readonly StyledProperty<bool> IsVisibleDelayProperty = AvaloniaProperty.Register<GeneratorsView, bool>(nameof(IsVisibleDelay), defaultValue: false);

  public static readonly StyledProperty<bool> IsVisibleSynchronizationFrequencyProperty = AvaloniaProperty.Register<GeneratorsView, bool>(nameof(IsVisibleSynchronizationFrequency), defaultValue: true);

  /// <summary>
  /// Goes through GetValue and SetValue, so bindings see every change.
  /// </summary>
  public bool IsVisibleDelay
  {
    get => GetValue(IsVisibleDelayProperty);
    set => SetValue(IsVisibleDelayProperty, value);
  }

  public bool IsVisibleSynchronizationFrequency
  {
    get => GetValue(IsVisibleSynchronizationFrequencyProperty);
    set => SetValue(IsVisibleSynchronizationFrequencyProperty, value);
  }

  public GeneratorsView()
  {
    // Builds the content declared in the paired XAML file.
    InitializeComponent();
  }
}
