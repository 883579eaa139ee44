/*
 * Holds the bindable state of a spectrum chart: data with an X offset and bin size, axis ranges, a
 * Y auto-scale flag, a label, and markers with a current selection. Each [ObservableProperty]
 * field becomes a generated public property that raises change notifications, so bound views
 * refresh on assignment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace GarlaRel
{
    public partial class ChartSpectrumViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<double> _data;

        [ObservableProperty]
        private double _offsetX;

        [ObservableProperty]
        private double _binSize;

        [ObservableProperty]
        private double _leftRange;

        [ObservableProperty]
        private double _rightRange;

        [ObservableProperty]
        private double _topRange;

        [ObservableProperty]
        private double _bottomRange;

        [ObservableProperty]
        private bool _isAutoScaleY;

        [ObservableProperty]
        private MarkerSpectrumViewModel selectedMarker;

        [ObservableProperty]
        private ObservableCollection<MarkerSpectrumViewModel> _markers;

        [ObservableProperty]
        private string _labelLeft;

        public ChartSpectrumViewModel()
        {
            // Only Markers is created here; Data, SelectedMarker and LabelLeft stay null until
            // assigned.
            Markers = new ObservableCollection<MarkerSpectrumViewModel>();
        }

        public void Update()
        {
        }
    }
}
