using Avalonia.Controls;
using Eremex.AvaloniaUI.Controls.Bars;
using Eremex.AvaloniaUI.Icons;

namespace SelleRen;

public class BaseToolBarTableDataView : UserControl
{
    public BaseToolBarTableDataView()
    {
        InitializeComponent();
    }

    #pragma warning disable 
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.1.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
#pragma warning restore 
}
