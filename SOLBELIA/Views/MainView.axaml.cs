/*
 * Builds the main view, then copies the app's complex name and type into the bottom info panel.
 */
using Avalonia.Controls;
using SOLBELIA.ViewModels;
using PelvizaBaseControls;

namespace SOLBELIA.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();

        // Runs after InitializeComponent, which assigns the named control bottomInfoPanel from the
        // markup.
        bottomInfoPanel.NameComplex = App.NameComplex;
        bottomInfoPanel.NameTypeComplex = App.NameTypeComplex;
    }
}
