using ParnasAdcDac;
using PelriLix;
using PelvizaBaseControls;
using SelleRen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Common part of the AEP methods: the list of test frequencies, kept in the list file, and
    /// the measurement at one frequency with the sound-card tone on and off.
    /// </summary>
    public abstract class AepViewModelBase : MethodViewModelBase
    {
        /// <summary>
        /// True once the list has been loaded; edits are saved from then on.
        /// </summary>
        bool isListLoaded;
        /// <summary>
        /// Set while the list is filled from the file, so filling it does not save it.
        /// </summary>
        bool isFillingList;

        protected AepViewModelBase()
        {
            ListLF.SetSaveTableName("lf");
            ListLF.Header = "Частоты";
            ListLF.AddColumn("lf", "Частота, Гц");
            ListLF.AllowEditableRow = true;
            DataTable table = ListLF.DataTable;
            table.RowChanged += (s, a) => SaveList();
            table.RowDeleted += (s, a) => SaveList();
            table.TableCleared += (s, a) => SaveList();
        }

        /// <summary>
        /// The test frequencies (Hz), edited in the table.
        /// </summary>
        public TableDataViewModel ListLF { get; } = new TableDataViewModel();

        /// <summary>
        /// Saves the list of test frequencies (Hz).
        /// </summary>
        public Action<List<double>> SaveListLF { get; set; }

        /// <summary>
        /// Loads the list of test frequencies (Hz).
        /// </summary>
        public Func<List<double>> LoadListLF { get; set; }

        /// <summary>
        /// The frequencies of the list: cells that hold a positive number, in table order.
        /// </summary>
        public List<double> Frequencies
        {
            get
            {
                List<double> list = new List<double>();
                foreach (DataRow row in ListLF.DataTable.Rows)
                {
                    if (row.RowState != DataRowState.Deleted && Tools.ValueToDouble(row[0], out double value) && value > 0)
                        list.Add(value);
                }
                return list;
            }
        }

        /// <summary>
        /// Loads the list (the saving relies on this load) and starts the live spectrum.
        /// </summary>
        public override Task StartAsync()
        {
            List<double>? list = LoadListLF?.Invoke();
            if (list != null)
            {
                isFillingList = true;
                try
                {
                    ListLF.DataTable.Rows.Clear();
                    foreach (double value in list)
                        ListLF.DataTable.Rows.Add(value);
                    // The blank row where a new frequency is typed.
                    ListLF.DataTable.Rows.Add();
                }
                finally
                {
                    isFillingList = false;
                }
                isListLoaded = true;
            }
            return base.StartAsync();
        }

        void SaveList()
        {
            if (isListLoaded && !isFillingList) SaveListLF?.Invoke(Frequencies);
        }

        /// <summary>
        /// Level at the frequency with the selected sound-card generator playing it, and with the
        /// generator off (the noise). Null when there is no converter or no generator.
        /// </summary>
        protected async Task<(double Level, double Noise)?> MeasureAsync(double frequency, CancellationToken token)
        {
            AudioGenerator? generator = Main.ManagerAudio.SelectedGenerator;
            if (AdcDac is not AdcDacBase adcDac || generator is null) return null;
            generator.Frequency = frequency;
            generator.Enable = true;
            double level;
            try
            {
                level = (await adcDac.WaitSpectrumAsync(token)).GetValue(frequency);
            }
            finally
            {
                generator.Enable = false;
            }
            double noise = (await adcDac.WaitSpectrumAsync(token)).GetValue(frequency);
            return (level, noise);
        }
    }
}
