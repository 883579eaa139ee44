using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using GarlaRel;
using ParnasAdcDac;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Исследования НЧ-ПЭМИН: the converter's own output plays the test signal; each pass reads
    /// the spectrum (µV) with the signal on and off and draws both over frequency.
    /// </summary>
    public partial class ResearchLfPeminViewModel : MethodViewModelBase
    {
        public ResearchLfPeminViewModel()
        {
            Signal = new SeriesResultsViewModel("Сигнал", TypeVerticalAxis.Left, Colors.Red);
            Noise = new SeriesResultsViewModel("Шум", TypeVerticalAxis.Left, Colors.Gray);
            Results = new ObservableCollection<SeriesResultsViewModel> { Signal, Noise };
            ButtonsStartStop.PropertyChanged += (s, a) => IsAutoSet = ButtonsStartStop.IsRun;
        }

        /// <summary>
        /// True while a pass or the automatic loop runs (it follows ButtonsStartStop.IsRun).
        /// </summary>
        [ObservableProperty] bool _isAutoSet;

        /// <summary>
        /// Frequency of the test signal, Hz.
        /// </summary>
        [ObservableProperty] double _testFrequency = 1000;

        /// <summary>
        /// Amplitude of the test signal, V peak.
        /// </summary>
        [ObservableProperty] double _testAmplitude = 0.1;

        /// <summary>
        /// Level at the test frequency with the signal on, from the last pass.
        /// </summary>
        [ObservableProperty] double? _signalLevel;

        /// <summary>
        /// Level at the test frequency with the signal off, from the last pass.
        /// </summary>
        [ObservableProperty] double? _noiseLevel;

        /// <summary>
        /// The curves of ChartResults.
        /// </summary>
        public ObservableCollection<SeriesResultsViewModel> Results { get; }

        /// <summary>
        /// Spectrum with the test signal on.
        /// </summary>
        public SeriesResultsViewModel Signal { get; }

        /// <summary>
        /// Spectrum with the test signal off.
        /// </summary>
        public SeriesResultsViewModel Noise { get; }

        protected override async Task PassAsync(CancellationToken token)
        {
            if (AdcDac is not AdcDacBase adcDac) return;
            adcDac.OutputSignal = TypeSignal.Sin;
            adcDac.OutputOffset = 0;
            adcDac.OutputFrequency = TestFrequency;
            adcDac.OutputAmplitude = TestAmplitude;
            adcDac.EnableWrite = true;
            SpectrumEventArgs on;
            try
            {
                on = await adcDac.WaitSpectrumAsync(token);
            }
            finally
            {
                adcDac.EnableWrite = false;
            }
            SpectrumEventArgs off = await adcDac.WaitSpectrumAsync(token);
            Signal.SetData(Points(on));
            Noise.SetData(Points(off));
            SignalLevel = on.GetValue(TestFrequency);
            NoiseLevel = off.GetValue(TestFrequency);
        }

        static (double, double)[] Points(SpectrumEventArgs spectrum)
        {
            (double, double)[] points = new (double, double)[spectrum.Values.Length];
            for (int i = 0; i < points.Length; i++)
                points[i] = (spectrum.StartFrequency + i * spectrum.BinWidth, spectrum.Values[i]);
            return points;
        }

        public override void Reset()
        {
            base.Reset();
            Signal.Clear();
            Noise.Clear();
            SignalLevel = null;
            NoiseLevel = null;
        }
    }
}
