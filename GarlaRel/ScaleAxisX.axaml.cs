/*
 * Keeps a horizontal value window inside Minimum..Maximum in step, whether it is set by centre and
 * span or by left and right edges. The constructor subscribes to each of the four window
 * properties, and each handler rewrites the other three from the changed one. All handlers share
 * one isUpdate flag, so writes made inside a handler do not start the others. The full-span
 * command sets both edges, and the edge handlers then derive the centre and span.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using PelvizaBaseControls;
using System;
using System.Reactive;

namespace GarlaRel;

public partial class ScaleAxisX : UserControl
{
    public double WidthLabel
    {
        get { return GetValue(WidthLabelProperty); }
        set { SetValue(WidthLabelProperty, value); }
    }
    public double WidthSetValue
    {
        get { return GetValue(WidthSetValueProperty); }
        set { SetValue(WidthSetValueProperty, value); }
    }
    public double Central
    {
        get { return GetValue(CentralProperty); }
        set { SetValue(CentralProperty, value); }
    }
    public double Span
    {
        get { return GetValue(SpanProperty); }
        set { SetValue(SpanProperty, value); }
    }
    public double RightRange
    {
        get { return GetValue(RightRangeProperty); }
        set { SetValue(RightRangeProperty, value); }
    }
    public double LeftRange
    {
        get { return GetValue(LeftRangeProperty); }
        set { SetValue(LeftRangeProperty, value); }
    }
    public double Maximum
    {
        get { return GetValue(MaximumProperty); }
        set { SetValue(MaximumProperty, value); }
    }
    public double Minimum
    {
        get { return GetValue(MinimumProperty); }
        set { SetValue(MinimumProperty, value); }
    }
    public string Suffix
    {
        get { return GetValue(SuffixProperty); }
        set { SetValue(SuffixProperty, value); }
    }
    public string Label
    {
        get { return GetValue(LabelProperty); }
        set { SetValue(LabelProperty, value); }
    }
    public RelayCommand SetFullSpanCommand
    {
        get { return GetValue(SetFullSpanCommandProperty); }
        set { SetValue(SetFullSpanCommandProperty, value); }
    }
    public string LabelFullSpan
    {
        get { return GetValue(LabelFullSpanProperty); }
        set { SetValue(LabelFullSpanProperty, value); }
    }

    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("WidthLabel", 65.0);
    public static readonly StyledProperty<double> WidthSetValueProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("WidthSetValue", 200.0);
    /// <summary>
    /// Central, Span and both edges start at 0, and Maximum starts at 100, so the window begins
    /// with zero width at the lower limit.
    /// </summary>
    public static readonly StyledProperty<double> CentralProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("Central");
    public static readonly StyledProperty<double> SpanProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("Span");
    public static readonly StyledProperty<double> RightRangeProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("RightRange");
    public static readonly StyledProperty<double> LeftRangeProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("LeftRange");
    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("Maximum", 100.0);
    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<ScaleAxisX, double>("Minimum");
    public static readonly StyledProperty<string> SuffixProperty =
        AvaloniaProperty.Register<ScaleAxisX, string>("Suffix", "");
    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<ScaleAxisX, string>("Label", "");
    public static readonly StyledProperty<RelayCommand> SetFullSpanCommandProperty =
        AvaloniaProperty.Register<ScaleAxisX, RelayCommand>("SetFullSpanCommand");
    public static readonly StyledProperty<string> LabelFullSpanProperty =
        AvaloniaProperty.Register<ScaleAxisX, string>("LabelFullSpan", "Весь спектр");
    public ScaleAxisX()
    {
        InitializeComponent();
        // LeftRange is set first, so the left handler runs against the old right edge; then the
        // right handler runs. With limits 0 and 100 and edges 20 and 60, Left 0 gives Span 60,
        // Central 30 and Right 60. Right 100 then gives Span 100, Central 50 and Left 0.
        SetFullSpanCommand = new RelayCommand(() =>
        {
            LeftRange = Minimum;
            RightRange = Maximum;
        });
        // A handler sets this guard before writing other window properties. Those writes raise
        // notifications synchronously, so the nested handlers see the guard and return instead of
        // recomputing from a half-updated state.
        bool isUpdate = false;
        // Editing the centre keeps the centre, moved first to the nearest limit if it lies beyond
        // one. If an edge passes a limit, that edge is pinned and the span shrinks around the new
        // centre. With Minimum 0, Span 40 and Central 10, the result is Left 0, Span 20 and
        // Right 20.
        this.GetObservable(CentralProperty).Subscribe((value) =>
        {
            if(isUpdate) return;
            isUpdate = true;
            // Writing Central here raises this same observable, which returns at once because the
            // flag is already set.
            if (Central < Minimum) Central = Minimum;
            if (Central > Maximum) Central = Maximum;
            LeftRange = Central - Span / 2.0;
            RightRange = Central + Span / 2.0;
            if (LeftRange < Minimum)
            {
                LeftRange = Minimum;
                Span = (Central - LeftRange) * 2;
                RightRange = LeftRange + Span;
            }
            if (RightRange > Maximum)
            {
                RightRange = Maximum;
                Span = (RightRange - Central) * 2;
                LeftRange = RightRange - Span;                
            }
            isUpdate = false;
        });
        // Changing the span keeps the centre while the window fits. If an edge passes a limit,
        // that edge is pinned and the centre moves so the span is kept. With limits 0 and 100,
        // Central 10 and Span 40, Left would be -10, so Left becomes 0, Central 20 and Right 40.
        this.GetObservable(SpanProperty).Subscribe((value) =>
        {
            if(isUpdate) return;
            isUpdate = true;
            LeftRange = Central - Span / 2.0;
            RightRange = Central + Span / 2.0;
            if (LeftRange < Minimum)
            {
                LeftRange = Minimum;
                // value is the newly notified span, equal to Span here, so the centre sits half a
                // span inside the pinned edge.
                Central = LeftRange + value / 2;
                RightRange = LeftRange + Span;
            }
            if (RightRange > Maximum)
            {
                RightRange = Maximum;
                Central = RightRange - value / 2;
                LeftRange = RightRange - Span;
            }
            isUpdate = false;
        });
        // Moving the left edge keeps the right edge: span and centre are taken from the two edges,
        // and the right edge is rewritten from them. With Left 10 and Right 50, Span is 40,
        // Central 30, and Right stays 50.
        this.GetObservable(LeftRangeProperty).Subscribe((value) =>
        {
            if(isUpdate) return;
            isUpdate = true;
            Span = RightRange - LeftRange;
            Central = LeftRange + Span / 2.0;
            // Central is computed before this clamp, so with crossed edges the span becomes 0 and
            // the right edge moves to their midpoint.
            if (Span < 0) Span = 0;
            if (Central < Minimum) Central = Minimum;
            
            RightRange = Central + Span / 2.0;
            isUpdate = false;

        });
        // Mirrors the left-edge handler, but here the left edge is rewritten. With Left 10 and
        // Right 50, the result is Span 40, Central 30, and Left stays 10.
        this.GetObservable(RightRangeProperty).Subscribe((value) =>
        {
            if(isUpdate) return;
            isUpdate = true;
            Span = RightRange - LeftRange;
            Central = LeftRange + Span / 2.0;
            if (Span < 0) Span = 0;
            if (Central < Minimum) Central = Minimum;
            
            LeftRange = Central - Span / 2.0;
            isUpdate = false;

        });
        this.GetObservable(MinimumProperty).Subscribe((value) =>
        {
        });
        this.GetObservable(MaximumProperty).Subscribe((value) =>
        {
        });
    }
}
