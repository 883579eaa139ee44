/*
 * View model for a spectrum marker defined by a center Position and a width Span, with bindable
 * Left and Right edges kept in step whenever either input changes; each new marker takes its Color
 * from RandomColors.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using System;


namespace GarlaRel;

public partial class SpanMarkerSpectrumViewModel : ObservableObject
{
    [ObservableProperty]
    private Color color;
    [ObservableProperty]
    private double position;
    partial void OnPositionChanged(double value)
    {
        // Edges sit half a span either side of the center, e.g. Position 100 and Span 20 give Left
        // 90 and Right 110.
        Left = Position - Span / 2;
        Right = Position + Span / 2;
    }
    [ObservableProperty]
    private double span;
    partial void OnSpanChanged(double value)
    {
        Left = Position - Span / 2;
        Right = Position + Span / 2;
    }
    [ObservableProperty]
    private double left;
    [ObservableProperty]
    private double right;
    [ObservableProperty]
    private string value="";
    public SpanMarkerSpectrumViewModel()
    {
        Color = RandomColors.GetNextColor();
    }
    public SpanMarkerSpectrumViewModel(double position, double span) : this()
    {
        Position = position;
        // Edges are final only after Span is set, because its handler recomputes both from the
        // current Position.
        Span = span;
    }

}
