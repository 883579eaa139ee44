/*
 * Shows a small marker whose text value and background color are styled properties that XAML can
 * set or bind. The border's background is built as a new solid brush from Color when the control
 * is created. It is built again whenever Color changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using PelvizaBaseControls;
using System;

namespace GarlaRel
{
    public partial class ValueStaticMarker : UserControl
    {
        public static readonly StyledProperty<string> ValueProperty =
            AvaloniaProperty.Register<ValueStaticMarker, string>(nameof(Value), defaultValue: "100");

        public string Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly StyledProperty<Color> ColorProperty =
            AvaloniaProperty.Register<ValueStaticMarker, Color>(nameof(Color), defaultValue: Colors.Red);

        public Color Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }


        public ValueStaticMarker()
        {
            // This must run first, because it loads the XAML and assigns the named border used
            // below.
            InitializeComponent();
            border.Background = new SolidColorBrush(Color);
            // Each new Color value replaces the border's brush with a fresh one instead of
            // recoloring the old brush.
            this.GetObservable(ColorProperty).Subscribe(value =>
            {
                border.Background = new SolidColorBrush(Color);
            });
        }


    }
}
