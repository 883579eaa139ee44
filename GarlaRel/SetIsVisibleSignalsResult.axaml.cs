/*
 * A user control that exposes a bindable collection of series result view models through a styled
 * property and builds its layout from XAML markup when constructed.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;

namespace GarlaRel;

public partial class SetIsVisibleSignalsResult : UserControl
{    
    /// <summary>
    /// The default collection is built once at registration, so every instance without its own
    /// ItemsSource shares that same collection, which starts with one default
    /// SeriesResultsViewModel.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<SeriesResultsViewModel>> ItemsSourceProperty =
        AvaloniaProperty.Register<SetIsVisibleSignalsResult, ObservableCollection<SeriesResultsViewModel>>(
            nameof(ItemsSource),
            defaultValue: new ObservableCollection<SeriesResultsViewModel> { new() }
        );
    public ObservableCollection<SeriesResultsViewModel> ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public SetIsVisibleSignalsResult()
    {
        InitializeComponent();
    }
}
