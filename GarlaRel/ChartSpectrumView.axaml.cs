using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Eremex.AvaloniaUI.Charts;
using PelvizaBaseControls;

namespace GarlaRel
{
    /// <summary>
    /// Представление графика спектра
    /// </summary>
    public partial class ChartSpectrumView : UserControl
    {
        /// <summary>
        /// Графитеская серия - линия
        /// </summary>
        CartesianSeries series = new CartesianSeries();
        /// <summary>
        /// Отображение линии на графике
        /// </summary>
        CartesianLineSeriesView lineSeriesView = new CartesianLineSeriesView();
        /// <summary>
        /// Адаптер
        /// </summary>
        ScatterDataAdapter dataAdapter = new ScatterDataAdapter();
        /// <summary>
        /// Данные
        /// </summary>
        public static readonly StyledProperty<List<double>> DataProperty = AvaloniaProperty.Register<ChartSpectrumView, List<double>>(
            nameof(Data), new List<double>());
        /// <summary>
        /// Данные
        /// </summary>
        public List<double> Data
        {
            get { return GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        /// <summary>
        /// Период дискретизации
        /// </summary>
        public static readonly StyledProperty<double> PeriodProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(Period), 1);
        /// <summary>
        /// Период дискретизации
        /// </summary>
        public double Period
        {
            get { return GetValue(PeriodProperty); }
            set
            {
                SetValue(PeriodProperty, value);
            }
        }
        /// <summary>
        /// Сметение в частоте / времени
        /// </summary>
        public static readonly StyledProperty<double> OffsetXProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(OffsetX), 0);
        /// <summary>
        /// Смещение в частоте / времени
        /// </summary>
        public double OffsetX
        {
            get { return GetValue(OffsetXProperty); }
            set
            {
                SetValue(OffsetXProperty, value);
            }
        }
        private MarkerSpectrumViewModel? markerMoved = null;
        /// <summary>
        /// Добавить данные
        /// </summary>
        /// <param name="point"></param>
        public void AddData((double Frequency, double Value) point)
        {
            // Points added here go straight into the adapter without touching Data. The next Data
            // change clears the adapter and replaces them.
            dataAdapter.Add(point);
        }
        private List<(double Frequency, double Value)> buffer = new List<(double Frequency, double Value)>();
        /// <summary>
        /// Добавить данные
        /// </summary>
        /// <param name="freq"></param>
        /// <param name="value"></param>
        public void AddData(double freq, double value)
        {
            dataAdapter.Add(new(freq, value));
        }
        /// <summary>
        /// Добавить данные
        /// </summary>
        /// <param name="freq"></param>
        /// <param name="value"></param>
        public void AddData(float freq, double value)
        {
            dataAdapter.Add(new(freq, value));
        }
        /// <summary>
        /// Добавить данные
        /// </summary>
        /// <param name="freq"></param>
        /// <param name="value"></param>
        public void AddData(double freq, float value)
        {
            dataAdapter.Add(new(freq, value));
        }
        /// <summary>
        /// Добавить данные
        /// </summary>
        /// <param name="freq"></param>
        /// <param name="value"></param>
        public void AddData(float freq, float value)
        {
            dataAdapter.Add(new(freq, value));
        }
        /// <summary>
        /// Задать данные
        /// </summary>
        /// <param name="data"></param>
        public void SetData(double[] data)
        {
            // Copies into a new list so that the DataProperty observer fires. The float overload
            // widens each value to double.
            List<double> list = new List<double>();
            for (int i = 0; i < data.Length; i++)
            {
                list.Add(data[i]);
            }
            Data = list;
        }
        /// <summary>
        /// Задать данные
        /// </summary>
        /// <param name="data"></param>
        public void SetData(float[] data)
        {
            List<double> list = new List<double>();
            for (int i = 0; i < data.Length; i++)
            {
                list.Add(data[i]);
            }
            Data = list;
        }
        /// <summary>
        /// Добавить статический маркер в указанную позицию
        /// </summary>
        /// <param name="position"></param>
        /// <param name="IsAutoUpdateValue">Если true - то при смене массивов вычисление значения, иначе значения обновляются только при создании </param>
        /// <returns></returns>
        public MarkerSpectrumViewModel AddStaticMarker(double position, bool IsAutoUpdateValue = false)
        {
            MarkerSpectrumViewModel newMarker = new MarkerSpectrumViewModel("", position);
            // Static markers are excluded from mouse dragging in GetLineUnderMouse.
            newMarker.IsStatic = true;
            newMarker.IsAutoUpdateValue = IsAutoUpdateValue;

            Markers.Add(newMarker);

            return newMarker;
        }
        /// <summary>
        /// Признак, что нужно отображать график перегрузки
        /// </summary>
        public static readonly StyledProperty<bool> IsVisibleOverflowProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsVisibleOverflow), false);
        /// <summary>
        /// Признак, что нужно отображать график перегрузки
        /// </summary>
        public bool IsVisibleOverflow
        {
            get { return GetValue(IsVisibleOverflowProperty); }
            set
            {
                SetValue(IsVisibleOverflowProperty, value);
            }
        }
        /// <summary>
        /// Признак, что нужно отображать панель с маркерами
        /// </summary>
        public static readonly StyledProperty<bool> IsVisiblePanelMarkersProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsVisiblePanelMarkers), true);
        /// <summary>
        /// Признак, что нужно отображать панель с маркерами
        /// </summary>
        public bool IsVisiblePanelMarkers
        {
            get { return GetValue(IsVisiblePanelMarkersProperty); }
            set
            {
                SetValue(IsVisiblePanelMarkersProperty, value);
            }
        }
        /// <summary>
        /// Заголовок для графика
        /// </summary>
        public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<ChartSpectrumView, string>(
            nameof(Title), "");
        /// <summary>
        /// Заголовок для графика
        /// </summary>
        public string Title
        {
            get { return GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        /// <summary>
        /// Признак, что нужно отображать панель с количеством точек
        /// </summary>
        public static readonly StyledProperty<bool> IsVisiblePanelCountPointsProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsVisiblePanelCountPoints), true);
        /// <summary>
        /// Признак, что нужно отображать панель с количеством точек
        /// </summary>
        public bool IsVisiblePanelCountPoints
        {
            get { return GetValue(IsVisiblePanelCountPointsProperty); }
            set
            {
                SetValue(IsVisiblePanelCountPointsProperty, value);
            }
        }
        /// <summary>
        /// Признак, что автопомасштабирование оси Y
        /// </summary>
        public static readonly StyledProperty<bool> IsAutoScaleYProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsAutoScaleY), true);
        /// <summary>
        /// Признак, что автопомасштабирование оси Y
        /// </summary>
        public bool IsAutoScaleY
        {
            get { return GetValue(IsAutoScaleYProperty); }
            set
            {
                SetValue(IsAutoScaleYProperty, value);
            }
        }

        /// <summary>
        /// Максимальная координата по Y
        /// </summary>
        public static readonly StyledProperty<double> TopRangeProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(TopRange), 0);
        /// <summary>
        /// Максимальная координата по Y
        /// </summary>
        public double TopRange
        {
            get { return GetValue(TopRangeProperty); }
            set
            {
                SetValue(TopRangeProperty, value);
            }
        }
        /// <summary>
        /// Минимальная координата по Y
        /// </summary>
        public static readonly StyledProperty<double> BottomRangeProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(BottomRange), 0);
        /// <summary>
        /// Минимальная координата по Y
        /// </summary>
        public double BottomRange
        {
            get { return GetValue(BottomRangeProperty); }
            set
            {
                SetValue(BottomRangeProperty, value);
            }
        }

        /// <summary>
        /// Подпись по оси Y
        /// </summary>
        public static readonly StyledProperty<string> LabelYProperty = AvaloniaProperty.Register<ChartSpectrumView, string>(
            nameof(LabelY), "Уровень, ");
        /// <summary>
        /// Подпись по оси Y
        /// </summary>
        public string LabelY
        {
            get { return GetValue(LabelYProperty); }
            set
            {
                SetValue(LabelYProperty, value);
            }
        }
        public static readonly StyledProperty<object?> UnitMeasureAxisYProperty = AvaloniaProperty.Register<ChartSpectrumView, object?>(
            nameof(UnitMeasureAxisY));
        /// <summary>
        /// Единица измерения по оси Y (в подписи оси выводится её Name)
        /// </summary>
        public object? UnitMeasureAxisY
        {
            get { return GetValue(UnitMeasureAxisYProperty); }
            set { SetValue(UnitMeasureAxisYProperty, value); }
        }
        /// <summary>
        /// Размерность маркеров (рисуется в ПЛ с резолвером)
        /// </summary>
        public static readonly StyledProperty<string?> MarkersUnitsProperty = AvaloniaProperty.Register<ChartSpectrumView, string?>(
            nameof(MarkersUnits));
        /// <summary>
        /// Размерность маркеров (рисуется в ПЛ с резолвером)
        /// </summary>
        public string? MarkersUnits
        {
            get { return GetValue(MarkersUnitsProperty); }
            set
            {
                SetValue(MarkersUnitsProperty, value);
            }
        }
        /// <summary>
        /// Признак, что автопомасштабирование оси X
        /// </summary>
        public static readonly StyledProperty<bool> IsAutoScaleXProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsAutoScaleX), true);
        /// <summary>
        /// Признак, что автопомасштабирование оси X
        /// </summary>
        public bool IsAutoScaleX
        {
            get { return GetValue(IsAutoScaleXProperty); }
            set
            {
                SetValue(IsAutoScaleXProperty, value);
            }
        }
        /// <summary>
        /// Показывать в МГц
        /// </summary>
        public static readonly StyledProperty<bool> IsMHzProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(IsMHz), true);
        /// <summary>
        /// Показывать в МГц
        /// </summary>
        public bool IsMHz
        {
            get { return GetValue(IsMHzProperty); }
            set
            {
                SetValue(IsMHzProperty, value);
            }
        }
        /// <summary>
        /// Левая граница координатной оси
        /// </summary>
        public static readonly StyledProperty<double> LeftRangeProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(LeftRange), 0);
        /// <summary>
        /// Левая граница координатной оси
        /// </summary>
        public double LeftRange
        {
            get { return GetValue(LeftRangeProperty); }
            set
            {
                SetValue(LeftRangeProperty, value);
            }
        }
        /// <summary>
        /// Правая граница координатной оси
        /// </summary>
        public static readonly StyledProperty<double> RightRangeProperty = AvaloniaProperty.Register<ChartSpectrumView, double>(
            nameof(RightRange), 0);
        /// <summary>
        /// Правая граница координатной оси
        /// </summary>
        public double RightRange
        {
            get { return GetValue(RightRangeProperty); }
            set
            {
                SetValue(RightRangeProperty, value);
            }
        }
        /// <summary>
        /// Подпись по оси X
        /// </summary>
        public static readonly StyledProperty<string> LabelXProperty = AvaloniaProperty.Register<ChartSpectrumView, string>(
            nameof(LabelX), "Частота, Гц");
        /// <summary>
        /// Подпись по оси X
        /// </summary>
        public string LabelX
        {
            get { return GetValue(LabelXProperty); }
            set
            {
                SetValue(LabelXProperty, value);
            }
        }
        /// <summary>
        /// Имя файла для сохранения
        /// </summary>
        public static readonly StyledProperty<string> FileNameProperty = AvaloniaProperty.Register<ChartSpectrumView, string>(
            nameof(FileName), "График");
        /// <summary>
        /// Имя файла для сохранения
        /// </summary>
        public string FileName
        {
            get { return GetValue(FileNameProperty); }
            set
            {
                SetValue(FileNameProperty, value);
            }
        }
        /// <summary>
        /// Цвет отрисовки
        /// </summary>
        public static readonly StyledProperty<SolidColorBrush> SignalColorBrushProperty = 
            AvaloniaProperty.Register<ChartSpectrumView, SolidColorBrush>(
            nameof(SignalColorBrush), new SolidColorBrush(RandomColors.GetNextColor()));
        /// <summary>
        /// Цвет отрисовки
        /// </summary>
        public SolidColorBrush SignalColorBrush
        {
            get { return GetValue(SignalColorBrushProperty); }
            set
            {
                SetValue(SignalColorBrushProperty, value);
            }
        }
        /// <summary>
        /// Признак, что нужно задавать автоматический цвет графика
        /// </summary>
        public static readonly StyledProperty<bool> AutoColorProperty = AvaloniaProperty.Register<ChartSpectrumView, bool>(
            nameof(AutoColor), true);
        /// <summary>
        /// Признак, что нужно задавать автоматический цвет графика
        /// </summary>
        public bool AutoColor
        {
            get { return GetValue(AutoColorProperty); }
            set
            {
                SetValue(AutoColorProperty, value);
            }
        }
        /// <summary>
        /// Маркеры к графику
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<MarkerSpectrumViewModel>> MarkersProperty =
            AvaloniaProperty.Register<ChartSpectrumView, ObservableCollection<MarkerSpectrumViewModel>>(
            nameof(Markers), new ObservableCollection<MarkerSpectrumViewModel>());
        /// <summary>
        /// Маркеры к графику
        /// </summary>
        public ObservableCollection<MarkerSpectrumViewModel> Markers
        {
            get { return GetValue(MarkersProperty); }
            set
            {
                SetValue(MarkersProperty, value);
            }
        }
        /// <summary>
        /// Полоски на оси X
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<SpanMarkerSpectrumViewModel>> 
           SpanMarkersProperty = AvaloniaProperty.Register<ChartSpectrumView, ObservableCollection<SpanMarkerSpectrumViewModel>>(
           nameof(SpanMarkers), new ObservableCollection<SpanMarkerSpectrumViewModel>());
        /// <summary>
        /// Полоски на оси X
        /// </summary>
        public ObservableCollection<SpanMarkerSpectrumViewModel> SpanMarkers
        {
            get { return GetValue(SpanMarkersProperty); }
            set
            {
                SetValue(SpanMarkersProperty, value);
            }
        }
        /// <summary>
        /// Получить номинальное значение для маркера шума
        /// В функцию передаются аргументы:
        /// частота
        /// полоса
        /// смещение
        /// период отсчетов
        /// </summary>
        public static Func<NoiseMarkerArgs, double> GetValueNoiseMarker = new Func<NoiseMarkerArgs, double>((NoiseMarkerArgs args) =>
        {
            // The default delegate returns 0 for every noise marker. The field is static, so
            // assigning it changes the result for every chart instance.
            return 0;
        });
        /// <summary>
        /// Аргументы для получения значения маркера шума
        /// </summary>
        public class NoiseMarkerArgs
        {
            public double Frequency;
            public double Period;
            public double OffsetX;
            public double Span;
            /// <summary>
            /// Аргументы для получения значения маркера шума
            /// </summary>
            /// <param name="frequency"></param>
            /// <param name="period"></param>
            /// <param name="offset"></param>
            /// <param name="span"></param>
            public NoiseMarkerArgs(double frequency, double period, double offset, double span)
            {
                Frequency = frequency;
                Period = period;
                OffsetX = offset;
                Span = span;
            }
        }
        /// <summary>
        /// Обновить значения в маркерах
        /// </summary>
        public void UpdateMarkers()
        {
            foreach (var marker in Markers)
            {
                UpdateMarker(marker);
            }
        }
        /// <summary>
        /// Обновить значения в маркере
        /// </summary>
        /// <param name="marker"></param>
        public void UpdateMarker(MarkerSpectrumViewModel marker)
        {
            // Markers without IsAutoUpdateValue, or any marker while Data is empty, are left
            // completely unchanged, position included.
            if (marker.IsAutoUpdateValue && Data.Count > 0)
            {
                double newpos = marker.IsTrackingMaximum ? MaxPosition : marker.Position;
                // Snaps the marker to the nearest sample and clamps the index to [0, Count-1].
                // Example: OffsetX = 100, Period = 0.5, position 101.3 gives 2.6, which rounds to
                // index 3 and position 101.5. Math.Round rounds halves to even, so 2.5 becomes 2.
                int i = (int)Math.Round((newpos - OffsetX) / Period);
                if (i < 0)
                {
                    i = 0;
                }
                if (i >= Data.Count)
                {
                    i = Data.Count - 1;
                }
                //обновляем положение маркера
                marker.Position = i * Period + OffsetX;
                //обновляем значение
                double v = Data[i];
                //вычисляем макс. значения слева и справа
                double maxLeft = Double.MinValue;
                double positionMaxLeft = 0;
                // Left peak search covers samples from the truncated index of LeftRange up to, but
                // not including, the marker. If that span is empty, positionMaxLeft stays 0 and PositionMaxLeft
                // becomes OffsetX.
                int startIndex = (int)((LeftRange - OffsetX) / Period);

                startIndex = startIndex < 0 ? 0 : startIndex;
                for (int j = startIndex; j < i; j++)
                {
                    if (Data[j] > maxLeft)
                    {
                        maxLeft = Data[j];
                        positionMaxLeft = j;
                    }
                }
                double maxRight = Double.MinValue;
                double positionMaxRight = 0;
                // Right peak search covers samples after the marker up to the truncated index of
                // RightRange, capped at Count. If that span is empty, positionMaxRight stays 0 and
                // PositionMaxRight becomes OffsetX.
                int stopIndex = (int)((RightRange - OffsetX) / Period);
                stopIndex = stopIndex > Data.Count ? Data.Count : stopIndex;
                for (int j = i + 1; j < stopIndex; j++)
                {
                    if (Data[j] > maxRight)
                    {
                        maxRight = Data[j];
                        positionMaxRight = j;
                    }
                }
                marker.PositionMaxLeft = positionMaxLeft * Period + OffsetX;
                marker.PositionMaxRight = positionMaxRight * Period + OffsetX;
                //если это маркер шума - то необходимо выполнить вычисление
                if (marker.Type.Type == TypeMarker.Types.Noise)
                {
                    // Noise markers take their value from the static GetValueNoiseMarker instead
                    // of the sample. The frequency passed is newpos before snapping, and the span
                    // is the current X range width.
                    v = GetValueNoiseMarker(new NoiseMarkerArgs(newpos, Period, OffsetX, RightRange - LeftRange));
                }

                // For a delta marker, the parent's ValueDouble and Position are whatever the
                // parent held when this line runs. UpdateMarkers walks Markers in order, so a
                // parent placed after its child is still one update behind.
                if (marker.ParentForDelta == null)
                {
                    marker.ValueDouble = v;
                    marker.Value = Tools.ValueToString(marker.ValueDouble);
                    marker.Frequency = marker.Position;
                }
                else
                {
                    marker.ValueDouble = v - marker.ParentForDelta.ValueDouble;
                    marker.Value = Tools.ValueToString(marker.ValueDouble);
                    marker.Frequency = Math.Abs(marker.Position - marker.ParentForDelta.Position);
                }

                // Copied from the fields as they were last set by the Data observer.
                marker.PositionMax = MaxPosition;
                marker.PositionCenter = CenterPosition;

            }
        }
        /// <summary>
        /// координата максимума
        /// </summary>
        public double MaxPosition = 0;
        /// <summary>
        /// координата центра
        /// </summary>
        public double CenterPosition = 0;

        /// <summary>
        /// Сохранить
        /// </summary>
        /// <returns></returns>
        public async Task Save()
        {
            await SaveTools.ShowSaveControlDialogWindow(this, FileName, 500);
        }

        /// <summary>
        /// Презентация графика
        /// </summary>
        public ChartSpectrumView()
        {
            InitializeComponent();
            toolbarButtonItemSave.Click += async (s, a) => { await Save(); };

            // The default values registered for these properties are single instances shared by
            // every ChartSpectrumView. Each control therefore gets its own collections here,
            // before the panel and the CollectionChanged handler attach to them. Assigning another
            // collection to Markers later leaves this handler and the panel on this one.
            Markers = new ObservableCollection<MarkerSpectrumViewModel>();
            SpanMarkers = new ObservableCollection<SpanMarkerSpectrumViewModel>();



            // The registered default brush is one object shared by all instances. UpdateColorChart
            // changes the brush's Color in place, so each control needs its own brush.
            SignalColorBrush = new SolidColorBrush(RandomColors.GetNextColor(), 1);
            this.GetObservable(SignalColorBrushProperty).Subscribe(value =>
            {
                lineSeriesView.Color = value.Color;
            });
            // GetObservable emits the current value immediately, so when AutoColor is true the
            // theme colour is applied at construction.
            this.GetObservable(AutoColorProperty).Subscribe(value =>
            {
                UpdateColorChart();
            });
            // Follows whichever brush SignalColorBrush holds, so theme changes to a brush set
            // later still reach the line.
            this.GetObservable(SignalColorBrushProperty).Select(brush => brush.GetObservable(
            SolidColorBrush.ColorProperty)).Switch().Subscribe(value =>
            {
                lineSeriesView.Color = value;
            });

            series.View = lineSeriesView;
            series.DataAdapter = dataAdapter;

            cartesianChart.Series.Add(series);
            cartesianChartAxisX.StripsSource = SpanMarkers;
            cartesianChart.PointerMoved += MouseMove;
            cartesianChart.PointerPressed += MouseDown;
            cartesianChart.PointerReleased += MouseUp;

            itemsControlMarkers.ItemsSource = Markers;
            Markers.CollectionChanged += (object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) =>
            {
                // A newly added marker starts at CenterPosition; static markers keep the position
                // they are given, and other changes move no marker.
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && Markers.Count > 0 && !Markers[^1].IsStatic)
                {
                    Markers[^1].Position = Markers[^1].PositionCenter = CenterPosition;
                }
            };

            // Fires only when a different value is assigned. Adding to the current list in place
            // does not trigger a redraw, which is why SetData always builds a new list.
            // GetObservable also emits the current value at subscription time.
            this.GetObservable(DataProperty).Subscribe(async (value) =>
                       {
                           // While the control is hidden, a new Data value is ignored entirely. It
                           // is plotted only when Data is assigned again after the control becomes
                           // visible.
                           if (IsVisible)
                           {
                               if (value != null && value.Count > 0)
                               {

                                   buffer.Clear();


                                   double fr = 0;
                                   // max starts at the overall minimum and min at the overall
                                   // maximum, so that samples inside [LeftRange, RightRange] can
                                   // move them. If no sample lies in that range, they stay swapped
                                   // and maxp keeps the previous MaxPosition.
                                   double max = value.Min();
                                   double min = value.Max();

                                   // Property values are read once before the loop. Every sample
                                   // uses the same snapshot, and GetValue is not called per
                                   // sample.
                                   double offsetX = OffsetX;
                                   double period = Period;
                                   double right = RightRange;
                                   double left = LeftRange;
                                   double maxp = MaxPosition;
                                   double topr = TopRange;
                                   double bottomr = BottomRange;
                                   for (int i = 0; i < value.Count; i++)
                                   {
                                       buffer.Add(new(offsetX + i * period, value[i]));
                                       fr = offsetX + i * period;
                                       if (fr >= left && fr <= right)
                                       {
                                           if (max < value[i])
                                           {
                                               max = value[i];
                                               maxp = offsetX + i * period;
                                           }
                                           if (min > value[i])
                                           {
                                               min = value[i];
                                           }
                                       }
                                   }
                                   if (IsAutoScaleY)
                                   {
                                       var diff = max - min;
                                       // Adds a 10 % margin above and below the peak-to-peak range
                                       // of the visible samples. Example: max -20, min -80 gives
                                       // diff 60, so top -14 and bottom -86.
                                       topr = max + diff * 0.1;
                                       bottomr = min - diff * 0.1;
                                   }
                                   // The adapter is detached while it is cleared and refilled,
                                   // then reattached below, so the series only sees the finished
                                   // point set.
                                   series.DataAdapter = null;

                                   var diffrange = topr - bottomr;
                                   // Hysteresis: the Y limits move only when the new value differs
                                   // from the current one by more than 20 % of the new span, so
                                   // small changes between frames do not make the axis jitter.
                                   // Example: new limits -14..-86 give a span of 72 and a
                                   // threshold of 14.4. A TopRange of -10 is kept, because it is
                                   // only 4 away. When IsAutoScaleY is false, topr and bottomr are
                                   // the current values, so nothing changes.
                                   if (Math.Abs(TopRange - topr) > diffrange * 0.2)
                                   {
                                       TopRange = topr;
                                   }
                                   if (Math.Abs(BottomRange - bottomr) > diffrange * 0.2)
                                   {
                                       BottomRange = bottomr;
                                   }

                                   // MaxPosition and CenterPosition must be set before
                                   // UpdateMarkers. Markers that track the maximum, and the
                                   // PositionMax and PositionCenter they copy, read these fields.
                                   MaxPosition = maxp;
                                   // Centre of the X range. Example: LeftRange 1e6 and RightRange
                                   // 3e6 give 2e6.
                                   CenterPosition = LeftRange + (RightRange - LeftRange) / 2;
                                   UpdateMarkers();
                                   dataAdapter.Clear();
                                   dataAdapter.AddRange(buffer);
                                   series.DataAdapter = dataAdapter;
                                   // "Точек: " is literal text inside the numeric format and 0
                                   // prints the count. Example: 1024 gives "Точек: 1024".
                                   textBlockCountPoints.Text = $"{value.Count:Точек: 0}";
                               }
                               else
                               {
                                   // Empty or null data only clears the plotted points. Axes,
                                   // markers and the point count keep their last values.
                                   dataAdapter.Clear();
                               }
                           }
                       });
        }

        void UpdateColorChart()
        {
            if (AutoColor && Application.Current != null)
            {
                // Only the Dark and Light variants are handled. Any other variant leaves the
                // current colour. The Color change reaches lineSeriesView through the
                // ColorProperty subscription in the constructor.
                if (Application.Current.ActualThemeVariant == ThemeVariant.Dark)
                {
                    SignalColorBrush.Color = Avalonia.Media.Colors.White;
                }
                else if (Application.Current.ActualThemeVariant == ThemeVariant.Light)
                {
                    SignalColorBrush.Color = Avalonia.Media.Colors.Blue;
                }
            }
        }

        // The application outlives the chart, so the chart follows theme changes only while it is
        // in a visual tree, and takes the current theme again each time it is attached.
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Avalonia.Application.Current.ActualThemeVariantChanged += ThemeVariantChanged;
            UpdateColorChart();
        }
        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            Avalonia.Application.Current.ActualThemeVariantChanged -= ThemeVariantChanged;
        }
        void ThemeVariantChanged(object? sender, EventArgs e) => UpdateColorChart();

        private void MouseUp(object? sender, PointerEventArgs e)
        {
            // Releasing the pointer ends the drag started in MouseDown.
            markerMoved = null;
        }

        private void MouseMove(object? sender, PointerEventArgs e)
        {
            if (markerMoved != null)
            {
                PointerPoint p = e.GetCurrentPoint(cartesianChart);
                CartesianDiagramCoordinates c = cartesianChart.ScreenPointToDiagramPoint(p.Position);
                if (c.InsideViewport)
                {
                    try
                    {
                        // Dragging snaps the marker to the nearest sample, clamped to the data.
                        // Any exception in this step is swallowed.
                        int newi = (int)Math.Round(((double)c.AxesX.First().Value - OffsetX) / Period);
                        if (newi < 0)
                        {
                            newi = 0;
                        }
                        else if (newi >= Data.Count)
                        {
                            newi = Data.Count - 1;
                        }
                        markerMoved.Position = newi * Period + OffsetX;
                        markerMoved.Value = Tools.ValueToString(Data[newi]);
                    }
                    catch { }
                }
                ;
            }
            else
            {
                PointerPoint p = e.GetCurrentPoint(cartesianChart);

                var marker = GetLineUnderMouse(p);
                if (marker != null)
                {
                    Cursor = new Cursor(StandardCursorType.SizeWestEast);
                }
                else
                {
                    Cursor = new Cursor(StandardCursorType.Arrow);
                }
            }
        }
        private void MouseDown(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                PointerPoint p = e.GetCurrentPoint(cartesianChart);

                var marker = GetLineUnderMouse(p);

                if (marker != null)
                {
                    //кликнули мышью по маркеру
                    markerMoved = marker;
                }
                ;
            }
            catch { }
        }
        /// <summary>
        /// Получить маркер с линией под мышью
        /// </summary>
        /// <param name="pointerPoint"></param>
        /// <returns></returns>
        MarkerSpectrumViewModel? GetLineUnderMouse(PointerPoint pointerPoint)
        {
            double mouseDiagramPosX = (double)(cartesianChart.ScreenPointToDiagramPoint(pointerPoint.Position).AxesX.First().Value);
            double offsetRange = 0;
            if (cartesianChartAxisX.Range != null && cartesianChartAxisX.Range.VisualMax != null && cartesianChartAxisX.Range.VisualMin != null)
            {
                // Hit tolerance is 1 % of the visible X span. Example: a visible range of 0..1e6
                // gives 10000. Without a visual range, no marker can be picked.
                offsetRange = ((double)cartesianChartAxisX.Range.VisualMax - (double)cartesianChartAxisX.Range.VisualMin) * 0.01;
            }
            else
            {
                return null;
            }
            //ищем маркер с одинаковой координатой меньше некоторого смещения
            foreach (var item in Markers)
            {
                if (Math.Abs(item.Position - mouseDiagramPosX) < offsetRange)
                {
                    // Static markers are never returned, so they cannot be dragged. The first
                    // non-static marker within tolerance, in collection order, wins.
                    if (!item.IsStatic)
                    {
                        return item;
                    }

                }
            }
            return null;
        }
    }
}
