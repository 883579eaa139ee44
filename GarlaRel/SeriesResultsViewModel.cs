/*
 * Holds the state of one plotted series: a name, a brush color, visibility flags, a vertical-axis
 * key and a scatter data adapter of (x, y) points. The observable properties notify bindings when
 * they change. Setting TypeVerticalAxis also updates AxisYKey. Points are appended through the Add
 * overloads, and SetData replaces all of them at once with a new adapter.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Charts;
using System;
using PelvizaBaseControls;

namespace GarlaRel
{
    public partial class SeriesResultsViewModel : ObservableObject
    {
        /// <summary>
        /// Count reads whichever adapter is current, so it reflects a replacement, but it raises no
        /// change notification of its own.
        /// </summary>
        public int Count { get { return DataAdapter.ItemCount; } }
        [ObservableProperty]
        SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.Red);
        [ObservableProperty]
        string nameResult = "result";
        [ObservableProperty]
        ScatterDataAdapter dataAdapter = new ScatterDataAdapter();
        [ObservableProperty]
        string axisYKey = "Left";
        [ObservableProperty]
        TypeVerticalAxis typeVerticalAxis;
        partial void OnTypeVerticalAxisChanged(TypeVerticalAxis value)
        {
            // Any value other than Right maps to "Left".
            if (value == TypeVerticalAxis.Right)
            {
                AxisYKey = "Right";
            }
            else
            {
                AxisYKey = "Left";
            }
        }
        [ObservableProperty]
        bool isVisible = true;
        [ObservableProperty]
        bool isEnabledSetIsVisibleOnPlot = true;
        [ObservableProperty]
        bool isVisibleValueToPoint = true;
        public SeriesResultsViewModel(string name, TypeVerticalAxis type, Color? color = null)
        {
            NameResult = name;
            IsEnabledSetIsVisibleOnPlot = true;
            // An explicit color wins, otherwise the next color comes from RandomColors; the
            // existing brush is changed, not replaced.
            SolidColorBrush.Color = color.HasValue ? (Color)color : RandomColors.GetNextColor();
            TypeVerticalAxis = type;

        }
        public SeriesResultsViewModel()
        {
            SolidColorBrush.Color = RandomColors.GetNextColor();
        }
        public void Clear()
        {
            try
            {
                // A failure while clearing is swallowed and the adapter is left as it is.
                DataAdapter.Clear();
            }
            catch
            {
                return;
            }
        }
        public void SetData((double, double)[] values)
        {
            // A new adapter is assigned rather than refilled, so the property change notifies
            // bindings of the new instance.
            DataAdapter = new ScatterDataAdapter(values);
        }
        public void Add(double freq, double value)
        {
            try
            {
                DataAdapter.Add((freq, value));
            }
            catch
            {
                // On failure the points already held are discarded for an empty adapter, and the
                // new point is lost too.
                DataAdapter = new ScatterDataAdapter();
            }
        }
        public void Add(ValueTuple<double, double> point)
        {
            // Unlike the Add overload taking two doubles, this overload and the ones after it let
            // exceptions from the adapter propagate.
            DataAdapter.Add(point);
        }
        public void Add(float freq, double value)
        {
            DataAdapter.Add((freq, value));
        }
        public void Add(double freq, float value)
        {
            DataAdapter.Add((freq, value));
        }
        public void Add(float freq, float value)
        {
            DataAdapter.Add((freq, value));
        }
    }
}
