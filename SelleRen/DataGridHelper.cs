/*
 * Registers a bool attached property that any Avalonia object can carry, with static accessors for
 * reading and writing it.
 */
using Avalonia;
using Avalonia.Data;

namespace SelleRen
{
	public class DataGridHelper : AvaloniaObject
	{
		/// <summary>
		/// Defaults to false, is not inherited by child elements, and binds one-way unless a
		/// binding says otherwise.
		/// </summary>
		public static readonly AttachedProperty<bool> HideHeaderProperty =
			AvaloniaProperty.RegisterAttached<DataGridHelper, AvaloniaObject, bool>("HideHeader", false, false, BindingMode.OneWay);

		public static void SetHideHeader(AvaloniaObject target, bool value)
		{
			target.SetValue(HideHeaderProperty, value);
		}

		public static bool GetHideHeader(AvaloniaObject target)
		{
			return target.GetValue(HideHeaderProperty);
		}
	}
}
