/*
 * A chart control that shows SeriesResultsViewModel series on the Eremex Cartesian chart, with
 * separate left- and right-axis legends, a draggable vertical marker and a save button. Results
 * feeds the chart's SeriesSource, and UpdateLegend splits it into the two legend lists whenever
 * the collection is replaced or changes. The marker is constantLine: a double-tap places it, a
 * press near it starts a drag recorded in markerMoved, pointer moves shift it, and release ends
 * the drag and writes its position to PositionMarker. PositionMarker and constantLine.AxisValue
 * copy each other in both directions, and the theme variant sets the marker colour.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using static System.Math;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Eremex.AvaloniaUI.Charts;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Controls.Bars;
using PelvizaBaseControls;

namespace GarlaRel
{
    public partial class ChartResults : UserControl
    {
        // Свойства для управления маркером
        public static readonly StyledProperty<bool> IsVisibleMarkerProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsVisibleMarker), false);
        
        public bool IsVisibleMarker
        {
            get => GetValue(IsVisibleMarkerProperty);
            set => SetValue(IsVisibleMarkerProperty, value);
        }
        
        public static readonly StyledProperty<double> PositionMarkerProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(PositionMarker), 0);
        
        public double PositionMarker
        {
            get => GetValue(PositionMarkerProperty);
            set => SetValue(PositionMarkerProperty, value);
        }
        
        /// <summary>
        /// Set only between a press on the marker and the next release. While it is non-null,
        /// MouseMove drags this line, and changes to constantLine.AxisValue are not copied into
        /// PositionMarker.
        /// </summary>
        ConstantLine markerMoved;
        
        /// <summary>
        /// The Black default is overwritten in the constructor and on attach whenever the theme
        /// variant is Dark or Light.
        /// </summary>
        public static readonly StyledProperty<Color> ColorMarkerProperty =
            AvaloniaProperty.Register<ChartResults, Color>(nameof(ColorMarker), Colors.Black);
        
        public Color ColorMarker
        {
            get => GetValue(ColorMarkerProperty);
            set => SetValue(ColorMarkerProperty, value);
        }
        
        public static readonly StyledProperty<bool> IsEnabledMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsEnabledMarkerLimitRight), false);
        
        public bool IsEnabledMarkerLimitRight
        {
            get => GetValue(IsEnabledMarkerLimitRightProperty);
            set => SetValue(IsEnabledMarkerLimitRightProperty, value);
        }
        
        public static readonly StyledProperty<bool> IsVisibleMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsVisibleMarkerLimitRight), false);
        
        public bool IsVisibleMarkerLimitRight
        {
            get => GetValue(IsVisibleMarkerLimitRightProperty);
            set => SetValue(IsVisibleMarkerLimitRightProperty, value);
        }
        
        public static readonly StyledProperty<double> PositionMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(PositionMarkerLimitRight), 0);
        
        public double PositionMarkerLimitRight
        {
            get => GetValue(PositionMarkerLimitRightProperty);
            set => SetValue(PositionMarkerLimitRightProperty, value);
        }
        
        public static readonly StyledProperty<Color> ColorMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, Color>(nameof(ColorMarkerLimitRight), Colors.Red);
        
        public Color ColorMarkerLimitRight
        {
            get => GetValue(ColorMarkerLimitRightProperty);
            set => SetValue(ColorMarkerLimitRightProperty, value);
        }
        
        public static readonly StyledProperty<string> FileNameProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(FileName), "График_результатов");
        
        public string FileName
        {
            get => GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public static readonly StyledProperty<bool> IsAutoScaleXProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsAutoScaleX), true);

        public bool IsAutoScaleX
        {
            get => GetValue(IsAutoScaleXProperty);
            set => SetValue(IsAutoScaleXProperty, value);
        }

        public static readonly StyledProperty<double> LeftRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(LeftRange), 0);

        public double LeftRange
        {
            get => GetValue(LeftRangeProperty);
            set => SetValue(LeftRangeProperty, value);
        }

        public static readonly StyledProperty<double> RightRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(RightRange), 10);

        public double RightRange
        {
            get => GetValue(RightRangeProperty);
            set => SetValue(RightRangeProperty, value);
        }

        public static readonly StyledProperty<bool> IsAutoScaleYProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsAutoScaleY), true);

        public bool IsAutoScaleY
        {
            get => GetValue(IsAutoScaleYProperty);
            set => SetValue(IsAutoScaleYProperty, value);
        }

        public static readonly StyledProperty<double> TopRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(TopRange), 0);

        public double TopRange
        {
            get => GetValue(TopRangeProperty);
            set => SetValue(TopRangeProperty, value);
        }

        public static readonly StyledProperty<double> BottomRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(BottomRange), 0);

        public double BottomRange
        {
            get => GetValue(BottomRangeProperty);
            set => SetValue(BottomRangeProperty, value);
        }

        
        public static readonly StyledProperty<string> TitleProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(Title), "Уровень, ");

        public string Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly StyledProperty<string> LabelLeftProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelLeft), "Уровень, ");

        public string LabelLeft
        {
            get => GetValue(LabelLeftProperty);
            set => SetValue(LabelLeftProperty, value);
        }

        public static readonly StyledProperty<string> LabelRightProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelRight),null);

        public string LabelRight
        {
            get => GetValue(LabelRightProperty);
            set => SetValue(LabelRightProperty, value);
        }

        public static readonly StyledProperty<string> LabelXProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelX), "Частота, Гц");

        public string LabelX
        {
            get => GetValue(LabelXProperty);
            set => SetValue(LabelXProperty, value);
        }
        
        public static readonly StyledProperty<double?> AxisXLogarithmicBaseProperty =
            AvaloniaProperty.Register<ChartResults, double?>(nameof(AxisXLogarithmicBase), null);
        
        public double? AxisXLogarithmicBase
        {
            get => GetValue(AxisXLogarithmicBaseProperty);
            set => SetValue(AxisXLogarithmicBaseProperty, value);
        }
        
        public static readonly StyledProperty<bool> IsVisibleLegendProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsVisibleLegend), true);
        
        public bool IsVisibleLegend
        {
            get => GetValue(IsVisibleLegendProperty);
            set => SetValue(IsVisibleLegendProperty, value);
        }
        
        
        /// <summary>
        /// The default collection is created once at registration and would be shared by every
        /// instance, so the constructor gives each control its own.
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<SeriesResultsViewModel>> ResultsProperty =
            AvaloniaProperty.Register<ChartResults, ObservableCollection<SeriesResultsViewModel>>(nameof(Results), new ObservableCollection<SeriesResultsViewModel>());

        public ObservableCollection<SeriesResultsViewModel> Results
        {
            get => GetValue(ResultsProperty);
            set => SetValue(ResultsProperty, value);
        }
        
        /// <summary>
        /// Creates the view model and appends it to the current Results collection, so the
        /// CollectionChanged handler attached in the constructor rebuilds the legends. A null color
        /// is passed to the view model constructor unchanged.
        /// </summary>
        public SeriesResultsViewModel AddSignalResults(string name, TypeVerticalAxis type, Color? color = null)
        {
            SeriesResultsViewModel resultsViewModel = new SeriesResultsViewModel(name, type, color);
            Results.Add(resultsViewModel);
            return resultsViewModel;
        }
        
        /// <summary>
        /// Legend lists bound to the left and right items controls in the constructor. They hold
        /// the same model instances as Results and are cleared and refilled by UpdateLegend.
        /// </summary>
        ObservableCollection<SeriesResultsViewModel> seriesViewModelsLeft = new ObservableCollection<SeriesResultsViewModel>();
        ObservableCollection<SeriesResultsViewModel> seriesViewModelsRight = new ObservableCollection<SeriesResultsViewModel>();

        public ChartResults()
        {
            this.InitializeComponent();
            // The async lambda awaits Save, so the dialog runs without blocking the click handler.
            toolbarButtonItemSave.Click +=
                async (s, a) => { await Save(); };
            Results = new ObservableCollection<SeriesResultsViewModel>();

            // GetObservable emits the current value at once and again on each later assignment, so
            // the chart and legends are wired to the collection created just above as well as to
            // any replacement. Each emission adds another CollectionChanged handler. The
            // collection == Results check makes handlers left on earlier collections ignore their
            // changes once those collections are replaced.
            this.GetObservable(ResultsProperty).Subscribe(value =>
            {
                cartesianChart.SeriesSource = Results;
                UpdateLegend(value);
                
                value.CollectionChanged += (s, a) =>
                {
                    if (s is ObservableCollection<SeriesResultsViewModel> collection)
                    {
                        if (collection == Results)
                        {
                            UpdateLegend(collection);
                        }
                    }
                };
            });
            // The legend controls keep these two fixed collections, and UpdateLegend changes their
            // contents rather than replacing them.
            itemsControlSignalLeft.ItemsSource = seriesViewModelsLeft;
            itemsControlSignalRight.ItemsSource = seriesViewModelsRight;
            
            
            cartesianChart.PointerMoved +=  MouseMove;
            cartesianChart.PointerPressed += MouseDown;
            cartesianChart.PointerReleased += MouseUp;
            cartesianChart.DoubleTapped += MouseDoubleDown;
            
            
            this.constantLine.GetObservable(ConstantLine.AxisValueProperty).Subscribe(value =>
            {
                // The copy is skipped during a drag so that PositionMarker does not follow every
                // pointer move. MouseUp copies the final position instead.
                if (markerMoved == null && constantLine.AxisValue != null)
                {
                    // AxisValue is formatted to text and parsed back to a double. If that fails,
                    // PositionMarker keeps its old value.
                    if (Double.TryParse($"{constantLine.AxisValue}", out var result))
                    {
                        PositionMarker = result;
                    }
                }

            });

            // This is the reverse direction of the sync above. An outside change to PositionMarker
            // moves the line. When the line moved first, this writes back the same value it just
            // produced.
            this.GetObservable(PositionMarkerProperty).Subscribe(value =>
            {
                constantLine.AxisValue = PositionMarker;
            });
            
   
            // Sets the starting colour; theme changes are followed while the chart is attached.
            UpdateColorChart();
            
        }
        
        // The application outlives the chart, so the chart follows theme changes only while it is
        // in a visual tree, and takes the current theme again each time it is attached.
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // The same method group is removed on detach, so each attach and detach pair adds and
            // removes exactly one handler. The colour is refreshed here because the theme may have
            // changed while the control was detached.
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
        /// Only the Dark and Light variants change the colour. Any other variant leaves ColorMarker
        /// as it was, including a value set by the caller.
        /// </summary>
        void UpdateColorChart()
        {
            if (Application.Current.ActualThemeVariant == ThemeVariant.Dark)
            {
                ColorMarker = Colors.White;
            }

            if (Application.Current.ActualThemeVariant == ThemeVariant.Light)
            {
                ColorMarker = Colors.Black;
            }

        }
        
        /// <summary>
        /// Rebuilds both legends from scratch in collection order. A model whose TypeVerticalAxis
        /// is neither Left nor Right appears in neither legend, though it is still drawn from
        /// SeriesSource.
        /// </summary>
        public void UpdateLegend(ObservableCollection<SeriesResultsViewModel> collection)
        {
            seriesViewModelsLeft.Clear();
            seriesViewModelsRight.Clear();
            foreach (SeriesResultsViewModel model in collection)
            {
                switch (model.TypeVerticalAxis)
                {
                    case TypeVerticalAxis.Left:
                        seriesViewModelsLeft.Add(model);
                        break;
                    case TypeVerticalAxis.Right:
                        seriesViewModelsRight.Add(model);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Moves the marker to the x value under a double-tap. Setting constantLine.AxisValue
        /// triggers the observable subscribed in the constructor, which updates PositionMarker. A
        /// tap outside the viewport is ignored. Any exception is swallowed and the marker stays
        /// where it was, for example when the first X axis has no values or its value cannot be
        /// cast to double.
        /// </summary>
        private void MouseDoubleDown(object? sender, TappedEventArgs e)
        {
            if (IsVisibleMarker)
            {
                var eventsPosition = e.GetPosition(cartesianChart);
                CartesianDiagramCoordinates point = cartesianChart.ScreenPointToDiagramPoint(eventsPosition);
                if (point.InsideViewport)
                {
                    try
                    {
                        // Only the first X axis is read, so the marker follows that axis even if
                        // the chart has several.
                        double? xValue = (double)point.AxesX.First().Value;
                        constantLine.AxisValue = xValue;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }
        
        /// <summary>
        /// Clears the drag state first so later AxisValue changes sync again. It then copies the
        /// final line position into PositionMarker, because updates were suppressed during the
        /// drag. This runs on every release while the marker is visible, even when no drag took
        /// place.
        /// </summary>
        private void MouseUp(object? sender, PointerEventArgs e)
        {
            if (IsVisibleMarker)
            {
                markerMoved = null;

                if (constantLine.AxisValue != null)
                {
                    if (Double.TryParse($"{constantLine.AxisValue}", out var result))
                    {
                        PositionMarker = result;
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Drags the grabbed line to the pointer's x value. When nothing is grabbed, it only
        /// switches the cursor to a resize arrow while the pointer is within grab distance of the
        /// marker.
        /// </summary>
        private void MouseMove(object? sender, PointerEventArgs e)
        {
            if (IsVisibleMarker)
            {
                if (markerMoved !=null)
                {
                    var pointerPoint = e.GetCurrentPoint(cartesianChart);

                    CartesianDiagramCoordinates point = cartesianChart.ScreenPointToDiagramPoint(pointerPoint.Position);
                    // If the pointer leaves the viewport, the line stays at its last in-viewport
                    // position until the pointer returns or the button is released.
                    if (point.InsideViewport)
                    {
                        try
                        {
                            double? xValue = (double)point.AxesX.First().Value;
                            markerMoved.AxisValue = xValue;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                else
                {
                    var pointerPoint = e.GetCurrentPoint(cartesianChart);
                    if (GetLineUnderMouse(pointerPoint)!=null)
                    {
                        this.Cursor = new Cursor(StandardCursorType.SizeWestEast);
                    }
                    else
                    {
                        this.Cursor = new Cursor(StandardCursorType.Arrow);
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts a drag only when the press lands within grab distance of the marker. A press
        /// elsewhere leaves markerMoved as it was.
        /// </summary>
        private void MouseDown(object? sender, PointerPressedEventArgs e)
        {
            if (IsVisibleMarker)
            {
                var pointerPoint = e.GetCurrentPoint(cartesianChart);

                var line = GetLineUnderMouse(pointerPoint);
                if (line != null)
                {
                    markerMoved = line;
                }
            }
        }
        
        /// <summary>
        /// Returns constantLine when the pointer's x value lies within 1% of the visible X range of
        /// it, and null otherwise. For example, with a visible range from 0 to 10 the tolerance is
        /// 0.1, so a marker at 5.0 is grabbed for pointer x values strictly between 4.9 and 5.1. It
        /// also returns null when the visible range is unknown, the marker has no value, the value
        /// does not parse, or any step throws.
        /// </summary>
        private ConstantLine GetLineUnderMouse(PointerPoint pointerPoint)
        {
            try
            {

                CartesianDiagramCoordinates point = cartesianChart.ScreenPointToDiagramPoint(pointerPoint.Position);

                double? xValue = (double)point.AxesX.First().Value;

                double delta = 0;
                if (axisX.Range!=null && axisX.Range.VisualMax!=null && axisX.Range.VisualMin!=null)
                {
                    // The tolerance is a difference of axis values, so it widens and narrows as
                    // the user zooms the X axis.
                    delta = ((double)axisX.Range.VisualMax - (double)axisX.Range.VisualMin) * 0.01;
                }
                else
                {
                    return null;
                }


                if (constantLine.AxisValue != null)
                {
                    if (Double.TryParse($"{constantLine.AxisValue}", out var result))
                    {
                        if (Abs(result - (double)xValue) < delta)
                        {
                            return constantLine;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            
            return null;
        }
        
        /// <summary>
        /// Passes this control, FileName and the fixed value 500 to
        /// SaveTools.ShowSaveControlDialogWindow and completes when that task completes.
        /// </summary>
        public async Task Save()
        {
            await SaveTools.ShowSaveControlDialogWindow(this, FileName, 500);
        }

    }
}
