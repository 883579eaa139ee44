using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Панель кнопок пуска и остановки метода: один проход, повтор проходов, остановка.
    /// </summary>
    public partial class ButtonsStartStopViewModel : ObservableObject
    {
        /// <summary>
        /// Pause after an automatic pass that ended at once, ms.
        /// </summary>
        const int IdlePause = 200;
        /// <summary>
        /// One measurement pass of the method.
        /// </summary>
        readonly Func<CancellationToken, Task> pass;
        CancellationTokenSource? cancel;
        /// <summary>
        /// The running pass or loop; it ends with IsRun and IsAuto cleared.
        /// </summary>
        Task running = Task.CompletedTask;

        /// <summary>
        /// True while the method repeats its passes automatically.
        /// </summary>
        [ObservableProperty] bool _isAuto;

        /// <summary>
        /// True while a pass or the automatic loop runs.
        /// </summary>
        [ObservableProperty] bool _isRun;

        public ButtonsStartStopViewModel(Func<CancellationToken, Task> pass)
        {
            this.pass = pass;
        }

        /// <summary>
        /// Makes one pass.
        /// </summary>
        [RelayCommand]
        Task Start() => Run(false);

        /// <summary>
        /// Repeats passes until stopped.
        /// </summary>
        [RelayCommand]
        Task Auto() => Run(true);

        /// <summary>
        /// Cancels the pass or the loop and waits for it to end.
        /// </summary>
        [RelayCommand]
        public async Task StopAsync()
        {
            cancel?.Cancel();
            await running;
        }

        Task Run(bool auto)
        {
            if (IsRun) return running;
            cancel = new CancellationTokenSource();
            running = RunPasses(auto, cancel.Token);
            return running;
        }

        async Task RunPasses(bool auto, CancellationToken token)
        {
            IsRun = true;
            IsAuto = auto;
            try
            {
                do
                {
                    Task passTask = pass(token);
                    // A pass with nothing to measure (an empty list, no generator) ends at once;
                    // repeated without a pause it would hold the UI thread and the stop button.
                    if (auto && passTask.IsCompleted) await Task.Delay(IdlePause, token);
                    await passTask;
                }
                while (auto && !token.IsCancellationRequested);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            finally
            {
                IsAuto = false;
                IsRun = false;
            }
        }
    }
}
