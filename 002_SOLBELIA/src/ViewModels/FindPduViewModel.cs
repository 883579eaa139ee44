using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Поиск ПДУ.
    /// </summary>
    public partial class FindPduViewModel : ObservableObject
    {
        /// <summary>
        /// Кнопки пуска и остановки.
        /// </summary>
        public ButtonsStartStopViewModel ButtonsStartStop { get; } = new ButtonsStartStopViewModel();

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
