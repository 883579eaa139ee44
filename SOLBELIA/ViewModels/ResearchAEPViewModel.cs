using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using GarlaRel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Исследования АЭП: each pass plays every listed frequency on the sound card; the levels with
    /// the tone on and off (dB(µV)) are drawn as two curves over frequency.
    /// </summary>
    public partial class ResearchAEPViewModel : AepViewModelBase
    {
        public ResearchAEPViewModel()
        {
            Level = new SeriesResultsViewModel("Уровень", TypeVerticalAxis.Left, Colors.Red);
            Noise = new SeriesResultsViewModel("Шум", TypeVerticalAxis.Left, Colors.Gray);
            Results = new ObservableCollection<SeriesResultsViewModel> { Level, Noise };
            ButtonsStartStop.PropertyChanged += (s, a) => IsAutoSet = ButtonsStartStop.IsRun;
        }

        /// <summary>
        /// True while a pass or the automatic loop runs (it follows ButtonsStartStop.IsRun).
        /// </summary>
        [ObservableProperty] bool _isAutoSet;

        /// <summary>
        /// The curves of ChartResults.
        /// </summary>
        public ObservableCollection<SeriesResultsViewModel> Results { get; }

        /// <summary>
        /// Level with the tone on, over frequency.
        /// </summary>
        public SeriesResultsViewModel Level { get; }

        /// <summary>
        /// Level with the tone off, over frequency.
        /// </summary>
        public SeriesResultsViewModel Noise { get; }

        protected override async Task PassAsync(CancellationToken token)
        {
            Level.Clear();
            Noise.Clear();
            foreach (double frequency in Frequencies)
            {
                if (await MeasureAsync(frequency, token) is not { } result) return;
                Level.Add(frequency, result.Level);
                Noise.Add(frequency, result.Noise);
            }
        }

        public override void Reset()
        {
            base.Reset();
            Level.Clear();
            Noise.Clear();
        }
    }
}
