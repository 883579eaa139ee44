/*
 * Holds the state of one file column and reports its position and import choice through the
 * UpdatedIndex callback.
 */
using System;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelleRen.SmartImport;

public partial class ColumnTableFromFileViewModel : ObservableObject
{
	public ColumnTableFromFileViewModel(DataColumn column)
	{
		Column = column;
	}

	[ObservableProperty]
	private DataColumn column;
	
	[ObservableProperty]
	private bool isEmpty;

	[ObservableProperty]
	private string header = "";
	
	/// <summary>
	/// -1 stands for no position yet.
	/// </summary>
	[ObservableProperty]
	private int columnNumber = -1;
	
	[ObservableProperty]
	private bool isImport = true;

	[ObservableProperty]
	private Action<int, DataColumn> updatedIndex = (index, a) => { };

	partial void OnColumnNumberChanged(int value)
	{
		UpdatedIndex.Invoke(value, Column);
	}

	/// <summary>
	/// Import toggles reuse the same callback, so one listener sees both position and inclusion
	/// changes.
	/// </summary>
	partial void OnIsImportChanged(bool value)
	{
		UpdatedIndex.Invoke(ColumnNumber, Column);
	}
}
