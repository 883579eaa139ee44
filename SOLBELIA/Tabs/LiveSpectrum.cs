using Avalonia;
using GarlaRel;
using ParnasAdcDac;
using SOLBELIA.ViewModels;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SOLBELIA.Tabs;

/// <summary>
/// Shows the live spectrum and the markers of a method on a ChartSpectrumView:
/// <c>tabs:LiveSpectrum.Method="{Binding FindPDU}"</c>.
/// </summary>
public sealed class LiveSpectrum
{
    public static readonly AttachedProperty<MethodViewModelBase?> MethodProperty =
        AvaloniaProperty.RegisterAttached<LiveSpectrum, ChartSpectrumView, MethodViewModelBase?>("Method");

    /// <summary>
    /// The link of a chart with its method.
    /// </summary>
    static readonly AttachedProperty<LiveSpectrum?> LinkProperty =
        AvaloniaProperty.RegisterAttached<LiveSpectrum, ChartSpectrumView, LiveSpectrum?>("Link");

    static LiveSpectrum()
    {
        MethodProperty.Changed.AddClassHandler<ChartSpectrumView>((chart, e) =>
        {
            chart.GetValue(LinkProperty)?.Detach();
            chart.SetValue(LinkProperty, e.NewValue is MethodViewModelBase method ? new LiveSpectrum(chart, method) : null);
        });
    }

    public static MethodViewModelBase? GetMethod(ChartSpectrumView chart) => chart.GetValue(MethodProperty);

    public static void SetMethod(ChartSpectrumView chart, MethodViewModelBase? value) => chart.SetValue(MethodProperty, value);

    readonly ChartSpectrumView chart;
    readonly MethodViewModelBase method;
    /// <summary>
    /// Frequency extent of the last spectrum shown.
    /// </summary>
    (double First, double Last) extent;

    LiveSpectrum(ChartSpectrumView chart, MethodViewModelBase method)
    {
        this.chart = chart;
        this.method = method;
        method.PropertyChanged += MethodPropertyChanged;
        method.Markers.CollectionChanged += MarkersChanged;
        MarkersChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        Show(method.Spectrum);
    }

    void Detach()
    {
        method.PropertyChanged -= MethodPropertyChanged;
        method.Markers.CollectionChanged -= MarkersChanged;
    }

    void MethodPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MethodViewModelBase.Spectrum)) Show(method.Spectrum);
    }

    /// <summary>
    /// The chart's markers follow the method's. Adding a marker to the chart moves it to the
    /// centre, so each keeps the position the method gave it.
    /// </summary>
    void MarkersChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        chart.Markers.Clear();
        foreach (MarkerSpectrumViewModel marker in method.Markers)
        {
            double position = marker.Position;
            chart.Markers.Add(marker);
            marker.Position = position;
        }
    }

    void Show(SpectrumEventArgs? e)
    {
        if (e == null || e.Values.Length == 0)
        {
            chart.SetData(System.Array.Empty<double>());
            return;
        }
        ShowSpectrum(chart, e, ref extent);
    }

    /// <summary>
    /// Shows the spectrum on the chart. A frequency extent other than the last one shown (other
    /// sample rate or resolution) shows the whole spectrum and becomes the limits of the scale, if any.
    /// </summary>
    internal static void ShowSpectrum(ChartSpectrumView chart, SpectrumEventArgs e, ref (double First, double Last) extent,
        ScaleAxisX? scale = null)
    {
        chart.Period = e.BinWidth;
        chart.OffsetX = e.StartFrequency;
        chart.UnitMeasureAxisY = e.Unit;
        chart.MarkersUnits = e.Unit.Name;
        double last = e.StartFrequency + (e.Values.Length - 1) * e.BinWidth;
        if (extent != (e.StartFrequency, last))
        {
            extent = (e.StartFrequency, last);
            if (scale != null)
            {
                scale.Minimum = e.StartFrequency;
                scale.Maximum = last;
            }
            chart.LeftRange = e.StartFrequency;
            chart.RightRange = last;
        }
        chart.SetData(e.Values);
    }
}
