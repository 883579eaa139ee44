/*
 * Maps a TypeMarker.Types value to the same display text the TypeMarker presets carry, for
 * Avalonia bindings.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GarlaRel
{
    public class TypeMarkerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TypeMarker.Types types)
            {
                switch(types)
                {
                    case TypeMarker.Types.Normal:
                        return "Нормальный";
                    case TypeMarker.Types.Noise:
                        return "Шумовой";
                }
            }

            // Null, another type or an undefined enum value yields an error notification, which
            // Avalonia reports as a binding error instead of showing a value.
            return new BindingNotification(new InvalidCastException(), BindingErrorType.Error);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value unchanged, without mapping text back to an enum.
            return value;
        }

        /// <summary>
        /// A shared instance that XAML can reference statically instead of creating a converter per
        /// binding.
        /// </summary>
        public static readonly TypeMarkerConverter Instance = new TypeMarkerConverter();
    }
}
