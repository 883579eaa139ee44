/*
 * Describes one chart series: its line color, the sorted numeric data adapter it exposes, and a
 * buffer of x/y points. The points are built from raw samples using an x offset and a fixed step.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Charts;
using System.Collections.Generic;

namespace GarlaRel
{
    public partial class SeriesViewModel : ObservableObject
    {
        [ObservableProperty]
        private Color color = Colors.Red;

        

        [ObservableProperty]
        private SortedNumericDataAdapter dataAdapter = new SortedNumericDataAdapter();

        public double OffsetX = 0.0;
        public double Period = 1.0;



        List<(double, double)> buffer = new List<(double, double)>();


        public void SetData(float[] data)
        {
            // The buffer is cleared first, so each call replaces the earlier points instead of
            // appending to them.
            buffer.Clear();
            for (int i = 0; i < data.Length; i++)
            {
                // Sample i is placed at OffsetX + i * Period. With OffsetX 100 and Period 0.5, the
                // fourth sample (i = 3) lands at x = 101.5.
                buffer.Add((OffsetX + i * Period, data[i]));
            }
            
            
        }

        public SeriesViewModel()
        {

            
        }


        public void Update()
        {
        }
    }
}
