using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Исследования НЧ-ПЭМИН.
    /// </summary>
    public partial class ResearchLfPeminViewModel : ObservableObject
    {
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
    }
}
