using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Измеритель акустического шума и вибрации: уровни входа в октавных полосах.
    /// </summary>
    public partial class OctaveNoiseMeterViewModel : ObservableObject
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
