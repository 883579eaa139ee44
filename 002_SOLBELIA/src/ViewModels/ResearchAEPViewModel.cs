using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Исследования АЭП.
    /// </summary>
    public partial class ResearchAEPViewModel : ObservableObject
    {
        /// <summary>
        /// Saves the list of test frequencies (Hz).
        /// </summary>
        public Action<List<double>> SaveListLF { get; set; }

        /// <summary>
        /// Loads the list of test frequencies (Hz).
        /// </summary>
        public Func<List<double>> LoadListLF { get; set; }

        /// <summary>
        /// True while the automatic measurement runs.
        /// </summary>
        [ObservableProperty] bool _isAutoSet;

        /// <summary>
        /// Starts the method.
        /// </summary>
        public Task StartAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the method.
        /// </summary>
        public Task StopAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears the results of the method.
        /// </summary>
        public void Reset()
        {
        }
    }
}
