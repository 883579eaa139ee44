/*
 * Pairs a separator string with a display name and provides four shared presets, listed in All.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelleRen.SmartImport;

public partial class SeparatorFileViewModel : ObservableObject
{
	[ObservableProperty]
	private string name = "";
	
	[ObservableProperty]
	private string value = "";


	public static SeparatorFileViewModel Tab = new SeparatorFileViewModel { Name = "Табуляция", Value = "\t" };
	/// <summary>
	/// Value is a lone line feed, not a carriage return and line feed pair.
	/// </summary>
	public static SeparatorFileViewModel Enter = new SeparatorFileViewModel { Name = "Перенос строки", Value = "\n" };
	public static SeparatorFileViewModel Comma = new SeparatorFileViewModel { Name = "Запятая", Value = "," };
	public static SeparatorFileViewModel Point = new SeparatorFileViewModel { Name = "Точка", Value = "." };

	/// <summary>
	/// Same instances as the static fields, in the order Tab, Enter, Comma, Point.
	/// </summary>
	public static ObservableCollection<SeparatorFileViewModel> All = [Tab, Enter, Comma, Point];
}
