using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace PelvizaBaseControls;

/// <summary>
/// A framed panel around its content, with a button in the corner that collapses and expands
/// the content. IsVisibleButtonCollapsed = false hides the button, leaving a plain framed box.
/// </summary>
public class HeaderPanel : ContentControl
{
    public static readonly StyledProperty<bool> IsVisibleButtonCollapsedProperty =
        AvaloniaProperty.Register<HeaderPanel, bool>(nameof(IsVisibleButtonCollapsed), true);

    public bool IsVisibleButtonCollapsed
    {
        get => GetValue(IsVisibleButtonCollapsedProperty);
        set => SetValue(IsVisibleButtonCollapsedProperty, value);
    }

    public HeaderPanel()
    {
        Template = new FuncControlTemplate<HeaderPanel>((panel, scope) =>
        {
            ToggleButton button = new()
            {
                Content = "–",
                Padding = new Thickness(4, 0),
                VerticalAlignment = VerticalAlignment.Top,
                [!IsVisibleProperty] = panel[!IsVisibleButtonCollapsedProperty]
            };
            ContentPresenter presenter = new()
            {
                Name = "PART_ContentPresenter",
                Margin = new Thickness(4, 2),
                [!ContentPresenter.ContentProperty] = panel[!ContentProperty],
                [!ContentPresenter.ContentTemplateProperty] = panel[!ContentTemplateProperty]
            };
            button.IsCheckedChanged += (_, _) =>
            {
                presenter.IsVisible = button.IsChecked != true;
                button.Content = button.IsChecked == true ? "+" : "–";
            };
            DockPanel.SetDock(button, Dock.Right);
            return new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                [!Border.BorderBrushProperty] = panel[!BorderBrushProperty],
                [!Border.BackgroundProperty] = panel[!BackgroundProperty],
                Child = new DockPanel { Children = { button, presenter } }
            };
        });
        BorderBrush = Brushes.Gray;
    }
}
