/*
 * Avalonia user control whose constructor builds its layout from markup.
 */
using Avalonia.Controls;

namespace SelleRen.SmartImport;

public partial class SettingsSmartImportView : Avalonia.Controls.UserControl
{
    public SettingsSmartImportView()
    {
        // Passing true makes the generated initializer load the XAML.
        InitializeComponent(true);
    }
}
