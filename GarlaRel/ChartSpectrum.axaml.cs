/*
 * A spectrum chart control. It turns the levels in Data into points at x = OffsetX + i × Period,
 * draws them as one line series, and lets markers read values from the same samples. A single
 * subscription in the constructor handles each new Data value: it fills a reused buffer, finds the
 * highest level within LeftRange..RightRange, rescales Y, and stores MaxPosition and
 * CenterPosition. Only then does it recompute every marker, because UpdateMarker reads both
 * fields. Pointer handlers let the user drag non-static markers along the sample grid.
 * SignalColorBrush sets the line colour and follows the application theme while AutoColor is set
 * and the control is attached.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Eremex.AvaloniaUI.Charts;
using Eremex.AvaloniaUI.Controls.Bars.Items;
using PelvizaBaseControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace GarlaRel
{
    public partial class ChartSpectrum : UserControl
    {
        /// <summary>
        /// The one series shown by the chart; its view and adapter are attached in the constructor.
        /// </summary>
        private CartesianSeries series = new CartesianSeries();
        private CartesianLineSeriesView lineSeriesView = new CartesianLineSeriesView();
        /// <summary>
        /// Holds the plotted points. Each nonempty Data update clears it and refills it from
        /// buffer, which also discards points added through AddData.
        /// </summary>
        private ScatterDataAdapter dataAdapter = new ScatterDataAdapter();
        /// <summary>
        /// Reused (x, level) list built on each Data update before it is copied into dataAdapter.
        /// </summary>
        private List<(double, double)> buffer = new List<(double, double)>();
    

        /// <summary>
        /// Levels of evenly spaced samples. Sample i is plotted at OffsetX + i × Period, and
        /// UpdateMarker and MouseMove reverse this to find the sample index for an X position.
        /// </summary>
        public List<double> Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public double Period { get => GetValue(PeriodProperty); set => SetValue(PeriodProperty, value); }
        public double OffsetX { get => GetValue(OffsetXProperty); set => SetValue(OffsetXProperty, value); }
        public bool IsVisibleOverflow { get => GetValue(IsVisibleOverflowProperty); set => SetValue(IsVisibleOverflowProperty, value); }
        public bool IsVisiblePanelMarkers { get => GetValue(IsVisiblePanelMarkersProperty); set => SetValue(IsVisiblePanelMarkersProperty, value); }
        public string Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsVisiblePanelCountPoints { get => GetValue(IsVisiblePanelCountPointsProperty); set => SetValue(IsVisiblePanelCountPointsProperty, value); }
        /// <summary>
        /// When true, each Data update computes TopRange and BottomRange from the levels. When
        /// false, the handler reads TopRange and BottomRange and writes back the same values.
        /// </summary>
        public bool IsAutoScaleY { get => GetValue(IsAutoScaleYProperty); set => SetValue(IsAutoScaleYProperty, value); }
        public double TopRange { get => GetValue(TopRangeProperty); set => SetValue(TopRangeProperty, value); }
        public double BottomRange { get => GetValue(BottomRangeProperty); set => SetValue(BottomRangeProperty, value); }
        public string LabelY { get => GetValue(LabelYProperty); set => SetValue(LabelYProperty, value); }
        /// <summary>
        /// Unit of the Y axis; the title shows its Name after LabelY.
        /// </summary>
        public object? UnitMeasureAxisY { get => GetValue(UnitMeasureAxisYProperty); set => SetValue(UnitMeasureAxisYProperty, value); }
        public string MarkersUnits { get => GetValue(MarkersUnitsProperty); set => SetValue(MarkersUnitsProperty, value); }
        public bool IsAutoScaleX { get => GetValue(IsAutoScaleXProperty); set => SetValue(IsAutoScaleXProperty, value); }
        public bool IsMHz { get => GetValue(IsMHzProperty); set => SetValue(IsMHzProperty, value); }
        /// <summary>
        /// LeftRange and RightRange bound the X interval searched for the maximum and for the
        /// neighbour peaks of markers. Their midpoint becomes CenterPosition.
        /// </summary>
        public double LeftRange { get => GetValue(LeftRangeProperty); set => SetValue(LeftRangeProperty, value); }
        public double RightRange { get => GetValue(RightRangeProperty); set => SetValue(RightRangeProperty, value); }
        public string LabelX { get => GetValue(LabelXProperty); set => SetValue(LabelXProperty, value); }
        public string FileName { get => GetValue(FileNameProperty); set => SetValue(FileNameProperty, value); }
        public SolidColorBrush SignalColorBrush { get => GetValue(SignalColorBrushProperty); set => SetValue(SignalColorBrushProperty, value); }
        public bool AutoColor { get => GetValue(AutoColorProperty); set => SetValue(AutoColorProperty, value); }


        /// <summary>
        /// The registered default is a single list object, so code that mutates Data in place
        /// instead of assigning a new list does not trigger the update subscription.
        /// </summary>
        public static readonly StyledProperty<List<double>> DataProperty =
        AvaloniaProperty.Register<ChartSpectrum, List<double>>(nameof(Data), new(), false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> PeriodProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(Period), 1, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> OffsetXProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(OffsetX), 0, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsVisibleOverflowProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsVisibleOverflow), false, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsVisiblePanelMarkersProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsVisiblePanelMarkers), true, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<ChartSpectrum, string>(nameof(Title), "", false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsVisiblePanelCountPointsProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsVisiblePanelCountPoints), true, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsAutoScaleYProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsAutoScaleY), true, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> TopRangeProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(TopRange), 0, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> BottomRangeProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(BottomRange), 0, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<string> LabelYProperty =
        AvaloniaProperty.Register<ChartSpectrum, string>(nameof(LabelY), "Уровень, ", false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<object?> UnitMeasureAxisYProperty =
        AvaloniaProperty.Register<ChartSpectrum, object?>(nameof(UnitMeasureAxisY), null, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<string> MarkersUnitsProperty =
        AvaloniaProperty.Register<ChartSpectrum, string>(nameof(MarkersUnits), null, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsAutoScaleXProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsAutoScaleX), true, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> IsMHzProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsMHz), true, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> LeftRangeProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(LeftRange), 0, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<double> RightRangeProperty =
        AvaloniaProperty.Register<ChartSpectrum, double>(nameof(RightRange), 0, false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<string> LabelXProperty =
        AvaloniaProperty.Register<ChartSpectrum, string>(nameof(LabelX), "Частота, Гц", false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<string> FileNameProperty =
        AvaloniaProperty.Register<ChartSpectrum, string>(nameof(FileName), "График", false, Avalonia.Data.BindingMode.OneWay);
        /// <summary>
        /// The registered default is one brush object. The constructor gives every instance its own
        /// brush before UpdateColorChart starts mutating its Color.
        /// </summary>
        public static readonly StyledProperty<SolidColorBrush> SignalColorBrushProperty =
        AvaloniaProperty.Register<ChartSpectrum, SolidColorBrush>(nameof(SignalColorBrush), new SolidColorBrush(RandomColors.GetNextColor(), 1), false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<bool> AutoColorProperty =
        AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(AutoColor), true, false, Avalonia.Data.BindingMode.OneWay);


        /// <summary>
        /// X position of the highest in-range level, written by the Data handler. Both stay 0 until
        /// the first nonempty Data update.
        /// </summary>
        public double MaxPosition;
        public double CenterPosition;

        /// <summary>
        /// Every AddData overload appends straight to the adapter and skips scaling, marker updates
        /// and Data, so the next Data update removes these points.
        /// </summary>
        public void AddData((double, double) point)
        {
            dataAdapter.Add(point);
        }
        public void AddData(double freq, double value)
        {
            dataAdapter.Add((freq, value));
        }
        public void AddData(float freq, double value)
        {
            dataAdapter.Add((freq, value));
        }
        public void AddData(double freq, float value)
        {
            dataAdapter.Add((freq, value));
        }
        public void AddData(float freq, float value)
        {
            dataAdapter.Add((freq, value));
        }
        /// <summary>
        /// Copies into a new list so that Data receives a new object and the Data subscription
        /// runs. A float array goes through the same widening copy in the overload below.
        /// </summary>
        public void SetData(double[] data)
        {
            var outData = new List<double>();
            for (int i = 0; i < data.Length; i++)
            {
                outData.Add(data[i]);
            }
            Data = outData;
        }
        public void SetData(float[] data)
        {
            var outData = new List<double>();

            for (int i = 0; i < data.Length; i++)
            {
                outData.Add(data[i]);
            }
            Data = outData;

        }

        /// <summary>
        /// Markers feeds the marker item list and is searched for dragging. SpanMarkers is the
        /// strip source of the X axis.
        /// </summary>
        public ObservableCollection<MarkerSpectrumViewModel> Markers { get => GetValue(MarkersProperty); set => SetValue(MarkersProperty, value); }
        public ObservableCollection<SpanMarkerSpectrumViewModel> SpanMarkers { get => GetValue(SpanMarkersProperty); set => SetValue(SpanMarkersProperty, value); }


        public static readonly StyledProperty<ObservableCollection<MarkerSpectrumViewModel>> MarkersProperty =
        AvaloniaProperty.Register<ChartSpectrum, ObservableCollection<MarkerSpectrumViewModel>>(nameof(Markers), new ObservableCollection<MarkerSpectrumViewModel>(), false, Avalonia.Data.BindingMode.OneWay);
        public static readonly StyledProperty<ObservableCollection<SpanMarkerSpectrumViewModel>> SpanMarkersProperty =
        AvaloniaProperty.Register<ChartSpectrum, ObservableCollection<SpanMarkerSpectrumViewModel>>(nameof(SpanMarkers), new ObservableCollection<SpanMarkerSpectrumViewModel>(), false, Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// A static marker is neither moved to the centre when added nor picked up by dragging.
        /// With the default IsAutoUpdateValue of false, UpdateMarker leaves it unchanged.
        /// </summary>
        public MarkerSpectrumViewModel AddStaticMarker(double position, bool IsAutoUpdateValue = false)
        {
            var markerNew = new MarkerSpectrumViewModel("", position);
            markerNew.IsStatic = true;
            markerNew.IsAutoUpdateValue = IsAutoUpdateValue;
            Markers.Add(markerNew);
            return markerNew;
        }
        /// <summary>
        /// Goes through the markers in collection order. A delta marker therefore uses the value
        /// its parent got in this pass only if the parent comes earlier in the list, and otherwise
        /// uses the parent's previous value.
        /// </summary>
        public void UpdateMarkers()
        {
            foreach (MarkerSpectrumViewModel marker in Markers)
            {
                UpdateMarker(marker);
            }
        }
        public void UpdateMarker(MarkerSpectrumViewModel marker)
        {

            // Markers that do not auto-update, and any marker while Data is empty, are left
            // untouched.
            if (marker.IsAutoUpdateValue && Data.Count > 0)
            {
                var posInput = marker.IsTrackingMaximum == true ? MaxPosition : marker.Position;
                // Snaps the X position to the nearest sample index. Example: OffsetX 100, Period
                // 10 and position 137 give 3.7, which rounds to index 4 and sets the marker to
                // 140. Math.Round rounds exact halves to the even neighbour.
                var pos = (int)Math.Round((posInput - OffsetX) / Period);
                // The index is clamped to 0..Count−1, so positions beyond either end of the data
                // stick to the first or last sample.
                pos = pos < 0 ? 0 : pos;
                pos = pos >= Data.Count ? Data.Count - 1 : pos;

                marker.Position = pos * Period + OffsetX;
                var value = Data[pos];

                // Looks for the highest sample from the LeftRange index up to just before the
                // marker. If no sample is checked, positionMaxLeft stays 0 and PositionMaxLeft
                // becomes OffsetX.
                double maxLeft = Double.MinValue;
                double positionMaxLeft = 0;
                var startPos = (int)((LeftRange - OffsetX) / Period);
                startPos = startPos < 0 ? 0 : startPos;
                for (int i = startPos; i < pos; i++)
                {
                    if (Data[i] > maxLeft)
                    {
                        maxLeft = Data[i];
                        positionMaxLeft = i;
                    }
                }
                double maxRight = Double.MinValue;
                double positionMaxRight = 0;
                // The right search runs from just after the marker to the RightRange index, capped
                // at Count. Ties keep the leftmost sample because the comparison is strict.
                var stopPos = (int)((RightRange - OffsetX) / Period);
                stopPos = stopPos > Data.Count ? Data.Count : stopPos;
                for (int i = pos + 1; i < stopPos; i++)
                {
                    if (Data[i] > maxRight)
                    {
                        maxRight = Data[i];
                        positionMaxRight = i;
                    }
                }
                marker.PositionMaxLeft = positionMaxLeft * Period + OffsetX;
                marker.PositionMaxRight = positionMaxRight * Period + OffsetX;

                // A noise marker takes its value from the replaceable GetValueNoiseMarker
                // delegate. It receives the unsnapped input position and the width of the X range
                // rather than the sample level.
                if (marker.Type.Type == TypeMarker.Types.Noise)
                {
                    var args = new NoiseMarkerArgs(posInput, Period, OffsetX, RightRange - LeftRange);
                    value = GetValueNoiseMarker(args);
                }
                // A marker without a parent reports its own level and position. A delta marker
                // reports the level difference from its parent and the absolute X distance to it.
                if (marker.ParentForDelta is null)
                {
                    marker.ValueDouble = value;
                    marker.Value = Tools.ValueToString(marker.ValueDouble);
                    marker.Frequency = marker.Position;
                }
                else
                {
                    marker.ValueDouble = value - marker.ParentForDelta.ValueDouble;
                    marker.Value = Tools.ValueToString(marker.ValueDouble);
                    marker.Frequency = Math.Abs(marker.Position - marker.ParentForDelta.Position);
                }
                marker.PositionMax = MaxPosition;
                marker.PositionCenter = CenterPosition;
            }
        }
        /// <summary>
        /// Carries the inputs for GetValueNoiseMarker: the position asked for, the sample spacing,
        /// the X offset and the span RightRange − LeftRange.
        /// </summary>
        public class NoiseMarkerArgs
        {
            public double Frequency, Period, OffsetX, Span;
            public NoiseMarkerArgs(double frequency, double period, double offset, double span)
            {
                Frequency = frequency;
                Period = period;
                OffsetX = offset;
                Span = span;
            }
        }
        /// <summary>
        /// Public and static, so one assignment changes how noise markers are valued for every
        /// chart. Until it is replaced, each noise marker gets 0.
        /// </summary>
        public static Func<NoiseMarkerArgs, double> GetValueNoiseMarker = (args) =>
        {
            return 0;
        };

        public async Task Save()
        {
            await SaveTools.ShowSaveControlDialogWindow(this, FileName, 500);
        }

        /// <summary>
        /// The wiring order matters. Markers must be a new collection before its CollectionChanged
        /// handler and ItemsSource are attached, and the series needs its view and adapter before
        /// it is added to the chart.
        /// </summary>
        public ChartSpectrum()
        {
            InitializeComponent();

            toolbarButtonItemSave.Click += async (s, a) =>
            {
                await Save();
            };

            // Replaces the shared default collections so that each chart has its own markers and
            // span strips.
            Markers = new ObservableCollection<MarkerSpectrumViewModel>();
            SpanMarkers = new ObservableCollection<SpanMarkerSpectrumViewModel>();

            // Setting a fresh brush here triggers the first subscription below, which copies its
            // colour to the line.
            this.SignalColorBrush = new SolidColorBrush(RandomColors.GetNextColor());
            this.GetObservable(SignalColorBrushProperty).Subscribe((value) =>
            {
                lineSeriesView.Color = value.Color;
            });

            this.GetObservable(AutoColorProperty).Subscribe((value) =>
            {
                UpdateColorChart();
            });
            // Theme colour changes mutate Color on the current brush; this subscription follows
            // whichever brush SignalColorBrush holds and carries them to the line.
            this.GetObservable(SignalColorBrushProperty).Select(brush => brush.GetObservable(SolidColorBrush.ColorProperty)).Switch().Subscribe((value) =>
            {
                lineSeriesView.Color = value;
            });

            series.View = lineSeriesView;
            series.DataAdapter = dataAdapter;
            this.cartesianChart.Series.Add(series);
            this.cartesianChartAxisX.StripsSource = SpanMarkers;

            this.cartesianChart.PointerMoved += MouseMove;
            this.cartesianChart.PointerPressed += MouseDown;
            this.cartesianChart.PointerReleased += MouseUp;

            this.itemsControlMarkers.ItemsSource = Markers;
            // A marker added at the end, other than a static one, is put at the centre of the X
            // range; static markers keep the position they are given.
            Markers.CollectionChanged += (object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) =>
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && Markers.Count > 0 && !Markers[Markers.Count - 1].IsStatic)
                {
                    Markers[Markers.Count - 1].Position = Markers[Markers.Count - 1].PositionCenter = CenterPosition;
                }
            };

            // Runs on every new Data value but does nothing while the control is not visible. Data
            // that arrives while hidden is not redrawn until Data changes again.
            this.GetObservable(DataProperty).Subscribe(async (value) =>
            {
                if (IsVisible == true)
                {
                    if (value != null && value.Count > 0)
                    {
                        buffer.Clear();

                        var pos = 0.0d;
                        // max starts at the smallest sample and min at the largest. The first
                        // in-range samples therefore move them towards the true extremes of the X
                        // range.
                        double max = Enumerable.Min(value);
                        double min = Enumerable.Max(value);
                        // Copies the properties into locals once, so that the loop does not read
                        // styled properties for every sample.
                        var offsetX = OffsetX;
                        var period = Period;
                        var rangeRight = RightRange;
                        var rangeLeft = LeftRange;
                        var maxPosition = MaxPosition;

                        // Обновление оси Y
                        var top = TopRange;
                        var bottom = BottomRange;
                        bool isAutoScaleY = IsAutoScaleY;

                        // Within the X range, max is raised to the highest level found and
                        // maxPosition follows it. If no in-range sample is above the global
                        // minimum, the previous MaxPosition is kept.
                        for (int i = 0; i < value.Count; i++)
                        {
                            buffer.Add((offsetX + i * period, value[i]));

                            pos = (offsetX + i * period);
                            if (pos >= rangeLeft && pos <= rangeRight)
                            {
                                if (max < value[i])
                                {
                                    max = value[i];
                                    maxPosition = offsetX + i * period;
                                }
                                if (min > value[i])
                                {
                                    min = value[i];
                                }
                            }
                        }

                        // Ten percent padding of the level spread. Example: max -20 and min -80
                        // give a spread of 60, top -14 and bottom -86.
                        if (isAutoScaleY == true)
                        {
                            var dif = max - min;
                            top = max + dif * 0.1;
                            bottom = min - dif * 0.1;
                        }

                        // The series has no adapter while Y ranges and markers are updated and the
                        // adapter is refilled. It gets the adapter back once the new points are in
                        // place.
                        series.DataAdapter = null;
                        var span = top - bottom;
                        // A range limit changes only when it moves by more than 20% of the new
                        // span. Example: top −14 and bottom −86 give a span of 72 and a threshold
                        // of 14.4, so a TopRange of −20 stays as it is.
                        if (Math.Abs(TopRange - top) > span * 0.2) TopRange = top;
                        if (Math.Abs(BottomRange - bottom) > span * 0.2) BottomRange = bottom;

                        // These two fields must be stored before UpdateMarkers, because markers
                        // that track the maximum or report the centre read them.
                        MaxPosition = maxPosition;
                        CenterPosition = LeftRange + (RightRange - LeftRange) / 2;

                        UpdateMarkers();

                        dataAdapter.Clear();
                        dataAdapter.AddRange(buffer);
                        series.DataAdapter = dataAdapter;

                        // The custom numeric format replaces the 0 placeholder with the point
                        // count after the literal prefix.
                        textBlockCountPoints.Text = value.Count.ToString("Точек: 0");
                    }
                    else
                    {
                        // Null or empty data only clears the plotted points. Ranges, markers and
                        // the point count keep their last values.
                        dataAdapter.Clear();
                    }
                }
            });
        }

        /// <summary>
        /// The marker currently being dragged. MouseDown sets it, MouseUp clears it, and while it
        /// is set MouseMove moves it instead of updating the cursor.
        /// </summary>
        private MarkerSpectrumViewModel? markerMoved = null;
        private void MouseUp(object? sender, PointerEventArgs e)
        {
            markerMoved = null;
        }

        private void MouseMove(object? sender, PointerEventArgs e)
        {
            // While dragging, only pointer positions inside the plotting area move the marker. The
            // position is snapped and clamped to the sample grid the same way as in UpdateMarker.
            if (markerMoved != null)
            {
                var point = e.GetCurrentPoint(cartesianChart);
                var diagram = cartesianChart.ScreenPointToDiagramPoint(point.Position);
                if (diagram.InsideViewport == true)
                {
                    try
                    {
                        var position = (int)Math.Round(((double)(diagram.AxesX.First().Value) - OffsetX) / Period);
                        if (position < 0)
                        {
                            position = 0;
                        }
                        else if (position >= Data.Count)
                        {
                            position = Data.Count - 1;
                        }
                        markerMoved.Position = position * Period + OffsetX;
                        // Dragging updates only the displayed Value text. ValueDouble and the
                        // neighbour peaks are recomputed only by UpdateMarker on the next Data
                        // update.
                        markerMoved.Value = Tools.ValueToString(Data[position]);
                    }
                    catch { }
                }
            }
            else
            {
                // Without a drag in progress, the cursor becomes a horizontal resize arrow
                // whenever a draggable marker is under the pointer.
                var point = e.GetCurrentPoint(cartesianChart);
                if (GetLineUnderMouse(point) != null)
                {
                    this.Cursor = new Avalonia.Input.Cursor(StandardCursorType.SizeWestEast);
                }
                else
                {
                    this.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Arrow);
                }
            }
        }
        /// <summary>
        /// Starts a drag only when a draggable marker is under the pointer. Exceptions from the hit
        /// test are discarded and no drag starts.
        /// </summary>
        private void MouseDown(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                var point = e.GetCurrentPoint(cartesianChart);
                var marker = GetLineUnderMouse(point);
                if (marker != null)
                {
                    markerMoved = marker;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// A marker counts as hit when the pointer's X value is within 1% of the visible axis
        /// width. Example: a visible range of 0 to 1000 gives a tolerance of 10. The first matching
        /// non-static marker in collection order wins.
        /// </summary>
        private MarkerSpectrumViewModel? GetLineUnderMouse(PointerPoint pointerPoint)
        {
            var diagram = cartesianChart.ScreenPointToDiagramPoint(pointerPoint.Position);
            var positionCursor = (double)diagram.AxesX.First().Value;

            double widthAxis = 0;
            // Without visible axis bounds no tolerance can be computed, so nothing is hit.
            if (cartesianChartAxisX.Range != null && cartesianChartAxisX.Range.VisualMax != null && cartesianChartAxisX.Range.VisualMin != null)
            {
                widthAxis = ((double)cartesianChartAxisX.Range.VisualMax - (double)cartesianChartAxisX.Range.VisualMin) * 0.01;
            }
            else
            {
                return null;
            }
            foreach (var m in Markers)
            {
                if (Math.Abs(m.Position - positionCursor) < widthAxis && m.IsStatic == false)
                {
                    return m;
                }
            }
            return null;
        }

        // The application outlives the chart, so the chart follows theme changes only while it is
        // in a visual tree, and takes the current theme again each time it is attached.
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Application.Current.ActualThemeVariantChanged += ThemeVariantChanged;
            UpdateColorChart();
        }
        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            Application.Current.ActualThemeVariantChanged -= ThemeVariantChanged;
        }
        void ThemeVariantChanged(object? sender, EventArgs e) => UpdateColorChart();
        /// <summary>
        /// Recolours by mutating the current brush. The Color observable chained in the constructor
        /// passes the change on to the line. Theme variants other than Dark and Light leave the
        /// colour as it is, and nothing changes when AutoColor is false.
        /// </summary>
        private void UpdateColorChart()
        {
            if (AutoColor == true)
            {
                if (Application.Current != null)
                {
                    if (Application.Current.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark)
                    {
                        this.SignalColorBrush.Color = Colors.White;
                    }
                    else if (Application.Current.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Light)
                    {
                        this.SignalColorBrush.Color = Colors.Blue;
                    }
                }
            }
        }
    }
}
