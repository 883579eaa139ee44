/*
 * Code-behind for an Avalonia view whose constructor only loads its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObdeTra;

public partial class SettingsRefClockGeneratorView : UserControl
{
    public SettingsRefClockGeneratorView()
    {
        InitializeComponent();
    }
}
