/*
 * A user control whose content comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;
using Eremex.AvaloniaUI.Controls.Bars;
using Eremex.AvaloniaUI.Icons;

namespace SelleRen;

public partial class BaseToolBarTableDataView : UserControl
{
    public BaseToolBarTableDataView()
    {
        // Loads the markup; named controls stay null until this runs.
        InitializeComponent();
    }
}
