/*
 * Avalonia user control with a styleable double property defaulting to 65; the constructor loads
 * its markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace PelriLix;

public partial class GeneratorLfView : UserControl
{
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }

    /// <summary>
    /// Registered under the wrapper's name, so markup and styles can set it.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty = AvaloniaProperty.Register<GeneratorLfView, double>(nameof(WidthLabel), 65D);
    public GeneratorLfView()
    {
        InitializeComponent();
    }
}
