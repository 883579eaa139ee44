using CommunityToolkit.Mvvm.ComponentModel;
using GarlaRel;
using ParnasAdcDac;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Поиск ПДУ: while the generator (GeneratorsView) plays, each pass finds the largest line of
    /// the spectrum (dB(mW)) and puts a marker on it.
    /// </summary>
    public partial class FindPduViewModel : MethodViewModelBase
    {
        /// <summary>
        /// Frequency of the largest line found by the last pass, Hz.
        /// </summary>
        [ObservableProperty] double? _peakFrequency;

        /// <summary>
        /// Level of that line.
        /// </summary>
        [ObservableProperty] double? _peakLevel;

        /// <summary>
        /// Unit of <see cref="PeakLevel"/>.
        /// </summary>
        [ObservableProperty] string _unitName = "";

        /// <summary>
        /// The marker on the largest line; on the chart from the first pass on.
        /// </summary>
        readonly MarkerSpectrumViewModel peakMarker = new MarkerSpectrumViewModel("ПДУ", 0);

        protected override async Task PassAsync(CancellationToken token)
        {
            if (AdcDac is not AdcDacBase adcDac) return;
            SpectrumEventArgs spectrum = await adcDac.WaitSpectrumAsync(token);
            // The first bin (DC) is no line.
            int peak = 1;
            for (int i = 2; i < spectrum.Values.Length; i++)
            {
                if (spectrum.Values[i] > spectrum.Values[peak]) peak = i;
            }
            PeakFrequency = spectrum.StartFrequency + peak * spectrum.BinWidth;
            PeakLevel = spectrum.Values[peak];
            UnitName = spectrum.Unit.Name;
            if (!Markers.Contains(peakMarker)) Markers.Add(peakMarker);
            peakMarker.Position = PeakFrequency.Value;
        }

        public override void Reset()
        {
            base.Reset();
            Markers.Clear();
            PeakFrequency = null;
            PeakLevel = null;
        }
    }
}
