/*
 * A user control whose styled properties hold two layout widths, an auto-scale flag and a value
 * with a minimum and maximum. Two subscriptions in the constructor keep Value equal to Maximum
 * while auto-scale is on.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Logging;
using Avalonia.Markup.Xaml;
using System.Reactive.Linq;

namespace GarlaRel;

public partial class ScaleAxisOscillogram : UserControl
{
    public static readonly StyledProperty<double> WidthLabelProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(WidthLabel), 65);

    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }

    public static readonly StyledProperty<double> WidthSetValueProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(WidthSetValue), 200);

    public double WidthSetValue
    {
        get => GetValue(WidthSetValueProperty);
        set => SetValue(WidthSetValueProperty, value);
    }
    /// <summary>
    /// Defaults to true, so Value follows Maximum from construction onward unless a caller turns
    /// this off.
    /// </summary>
    public static readonly StyledProperty<bool> IsAutoScaleProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, bool>(nameof(IsAutoScale), true);

    public bool IsAutoScale
    {
        get => GetValue(IsAutoScaleProperty);
        set => SetValue(IsAutoScaleProperty, value);
    }
    public static readonly StyledProperty<double> ValueProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(Value));

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
    public static readonly StyledProperty<double> MinimumProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(Minimum));

    public double Minimum
    {
        get => GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }
    public static readonly StyledProperty<double> MaximumProperty = AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(Maximum),1000);

    public double Maximum
    {
        get => GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public ScaleAxisOscillogram()
    {
        InitializeComponent();
        // GetObservable emits the current value on subscribe, so with the default true Value
        // becomes 1000 at once. Turning the flag on later snaps Value to the current Maximum, and
        // turning it off leaves Value unchanged.
        this.GetObservable(IsAutoScaleProperty).Subscribe(value =>
        {
            if (value)
            {
                Value = Maximum;
            }
        });
        // While auto-scale is on, each new Maximum is copied into Value, e.g. Maximum 250 gives
        // Value 250. Minimum plays no part here.
        this.GetObservable(MaximumProperty).Subscribe(value =>
        {
            if (IsAutoScale)
            {
                Value = value;
            }
        });
    }
}
