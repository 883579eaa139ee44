using CommunityToolkit.Mvvm.ComponentModel;

namespace SOLBELIA.ViewModels
{
    /// <summary>
    /// Панель кнопок пуска и остановки метода.
    /// </summary>
    public partial class ButtonsStartStopViewModel : ObservableObject
    {
        /// <summary>
        /// True while the method repeats its passes automatically.
        /// </summary>
        [ObservableProperty] bool _isAuto;
    }
}
