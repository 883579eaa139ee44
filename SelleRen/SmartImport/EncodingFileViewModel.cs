/*
 * Pairs a text encoding with a display name and provides shared preset instances, gathered in All
 * for selection lists.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelleRen.SmartImport;

public partial class EncodingFileViewModel : ObservableObject
{
	
	[ObservableProperty]
	private Encoding encoding = Encoding.UTF8;

	[ObservableProperty]
	private string name = "UTF-8";
	
	
	public static EncodingFileViewModel ASCII = new EncodingFileViewModel { Encoding = Encoding.ASCII, Name = "ASCII" };
	/// <summary>
	/// Encoding.Unicode is UTF-16 little endian.
	/// </summary>
	public static EncodingFileViewModel Unicode = new EncodingFileViewModel { Encoding = Encoding.Unicode, Name = "Unicode" };
	public static EncodingFileViewModel UTF8 = new EncodingFileViewModel { Encoding = Encoding.UTF8, Name = "UTF-8" };
	public static EncodingFileViewModel UTF32 = new EncodingFileViewModel { Encoding = Encoding.UTF32, Name = "UTF-32" };
	public static EncodingFileViewModel UTF7 = new EncodingFileViewModel { Encoding = Encoding.UTF7, Name = "UTF-7" };
	public static EncodingFileViewModel BigEndianUnicode = new EncodingFileViewModel { Encoding = Encoding.BigEndianUnicode, Name = "Big Endian Unicode" };


	/// <summary>
	/// All holds the very instances in the static fields, so an item picked from All compares equal
	/// by reference to them.
	/// </summary>
	public static ObservableCollection<EncodingFileViewModel> All = [ASCII, Unicode, UTF8, UTF32, UTF7, BigEndianUnicode];

}
