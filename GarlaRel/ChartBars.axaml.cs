/*
 * A user control wraps a bar chart whose labels, title, series name, colour, logarithmic base,
 * crosshair visibility and data source are styled properties that can be set or bound from markup.
 * Callers push points through SetData, which pairs two arrays by index and replaces the adapter's
 * contents. While AutoColor is on, the series colour follows the application theme: it is picked
 * when the control is built, when it is attached to a visual tree, on each theme change while
 * attached, and whenever AutoColor changes. The toolbar save button hands the control to the
 * shared save dialog.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Eremex.AvaloniaUI.Charts;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvizaBaseControls;

namespace GarlaRel
{
    public partial class ChartBars : UserControl
    {
        /// <summary>
        /// Every property here is registered as non-inheriting with a OneWay default binding, so a
        /// plain binding carries values from the source into the control and not back.
        /// </summary>
        public static readonly StyledProperty<string> LabelYProperty =
        AvaloniaProperty.Register<ChartBars, string>(nameof(LabelY), defaultValue: "Уровень, ", inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public string LabelY
        {
            get => GetValue(LabelYProperty);
            set => SetValue(LabelYProperty, value);
        }
        public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<ChartBars, string>(nameof(Title), defaultValue: "", inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public string Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public static readonly StyledProperty<string> LabelXProperty =
        AvaloniaProperty.Register<ChartBars, string>(nameof(LabelX), defaultValue: "Частота, Гц", inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public string LabelX
        {
            get => GetValue(LabelXProperty);
            set => SetValue(LabelXProperty, value);
        }
        public static readonly StyledProperty<string> SeriesNameProperty =
        AvaloniaProperty.Register<ChartBars, string>(nameof(SeriesName), defaultValue: "", inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public string SeriesName
        {
            get => GetValue(SeriesNameProperty);
            set => SetValue(SeriesNameProperty, value);
        }
        /// <summary>
        /// While AutoColor is true and the theme is dark or light, UpdateColorChart overwrites any
        /// colour assigned here. To keep a manual colour, set AutoColor to false.
        /// </summary>
        public static readonly StyledProperty<Avalonia.Media.Color> ColorProperty =
        AvaloniaProperty.Register<ChartBars, Avalonia.Media.Color>(nameof(Color), defaultValue: Avalonia.Media.Colors.SteelBlue, inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public Avalonia.Media.Color Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
        public static readonly StyledProperty<double> LogarithmicBaseProperty =
        AvaloniaProperty.Register<ChartBars, double>(nameof(LogarithmicBase), defaultValue: 2, inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public double LogarithmicBase
        {
            get => GetValue(LogarithmicBaseProperty);
            set => SetValue(LogarithmicBaseProperty, value);
        }
        public static readonly StyledProperty<bool> IsVisibleCrosshairProperty =
        AvaloniaProperty.Register<ChartBars, bool>(nameof(IsVisibleCrosshair), defaultValue: false, inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public bool IsVisibleCrosshair
        {
            get => GetValue(IsVisibleCrosshairProperty);
            set => SetValue(IsVisibleCrosshairProperty, value);
        }
        /// <summary>
        /// The default value is one adapter instance shared by the registration. The constructor
        /// gives each chart its own adapter so that separate charts do not share points.
        /// </summary>
        public static readonly StyledProperty<SortedNumericDataAdapter> DataAdapterProperty =
        AvaloniaProperty.Register<ChartBars, SortedNumericDataAdapter>(nameof(DataAdapter), defaultValue: new SortedNumericDataAdapter(), inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public SortedNumericDataAdapter DataAdapter
        {
            get => GetValue(DataAdapterProperty);
            set => SetValue(DataAdapterProperty, value);
        }
        public static readonly StyledProperty<bool> AutoColorProperty =
            AvaloniaProperty.Register<ChartBars, bool>(nameof(AutoColor), defaultValue: true, inherits: false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        public bool AutoColor
        {
            get => GetValue(AutoColorProperty);
            set => SetValue(AutoColorProperty, value);
        }
        /// <summary>
        /// Picks white for the dark theme and blue for the light theme. Colour stays as it is when
        /// AutoColor is false, when no application exists, or when the theme is any other variant.
        /// </summary>
        void UpdateColorChart()
        {
            if (AutoColor)
            {
                if (Application.Current is not null)
                {
                    if (Application.Current.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark)
                    {
                        Color = Avalonia.Media.Colors.White;
                        return;
                    }
                    else
                        if (Application.Current.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Light)
                    {
                        Color = Avalonia.Media.Colors.Blue;
                        return;
                    }
                }
            }
        }
        // Reapplies the automatic colour whenever the application theme switches at runtime. The
        // application outlives the chart, so this holds only while the chart is in a visual tree,
        // and the chart takes the current theme again each time it is attached.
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
        public ChartBars()
        {
            this.InitializeComponent();
            // The async lambda awaits Save, so the dialog runs without blocking the click
            // handler's thread.
            toolbarButtonItemSave.Click += async (s, a) => { await Save(); };
            // Replaces the shared default adapter described at the property registration.
            DataAdapter = new SortedNumericDataAdapter();
            this.GetObservable(LabelYProperty).Subscribe(value => { });
            this.GetObservable(LogarithmicBaseProperty).Subscribe(value => { });
            // GetObservable emits the current value as soon as it is subscribed, so this applies
            // the theme colour once during construction and again on every later AutoColor change.
            this.GetObservable(AutoColorProperty).Subscribe(value => { UpdateColorChart(); });
        }
        /// <summary>
        /// Saves the chart as an image through the save dialog.
        /// </summary>
        public async Task Save()
        {
            await SaveTools.ShowSaveControlDialogWindow(this, "График", 500);
        }
        /// <summary>
        /// Builds points from index 0 up to the shorter array's length and ignores extra elements.
        /// For example, three entries in freqs and two in values give two points. Empty arrays
        /// leave the chart with no points.
        /// </summary>
        public void SetData(double[] freqs, double[] values)
        {
            var data = new List<(double X, double Y)>(); // List of tuples
            for (int i = 0; i < freqs.Length && i < values.Length; i++)
            {
                data.Add((freqs[i], values[i])); // Add tuples
            }
            // Clearing first makes each call replace the previous data instead of appending to it.
            DataAdapter.Clear();
            DataAdapter.AddRange(data);
        }
    }
}
