using SelleRen;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Поиск АЭП: each pass plays every listed frequency on the sound card and puts the level with
    /// the tone on, the noise with it off and their difference (dB(µV)) into the results table.
    /// </summary>
    public partial class FindAepViewModel : AepViewModelBase
    {
        public FindAepViewModel()
        {
            Results.AddColumn("frequency", "Частота, Гц").AllowEditing = false;
            Results.AddColumn("level", "Уровень, дБ(мкВ)").AllowEditing = false;
            Results.AddColumn("noise", "Шум, дБ(мкВ)").AllowEditing = false;
            Results.AddColumn("difference", "Разность, дБ").AllowEditing = false;
        }

        /// <summary>
        /// Results of the last pass: frequency, level, noise, difference.
        /// </summary>
        public TableDataViewModel Results { get; } = new TableDataViewModel();

        protected override async Task PassAsync(CancellationToken token)
        {
            Results.DataTable.Rows.Clear();
            foreach (double frequency in Frequencies)
            {
                if (await MeasureAsync(frequency, token) is not { } result) return;
                Results.DataTable.Rows.Add(frequency, Math.Round(result.Level, 2), Math.Round(result.Noise, 2),
                    Math.Round(result.Level - result.Noise, 2));
            }
        }

        public override void Reset()
        {
            base.Reset();
            Results.DataTable.Rows.Clear();
        }
    }
}
