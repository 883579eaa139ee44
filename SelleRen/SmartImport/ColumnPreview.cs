/*
 * Holds one preview column's settings; TablePreviewViewModel.AddColumn turns them into a DataTable
 * column of DataType named ColumnName, wrapped with Header.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SelleRen.SmartImport;

public struct ColumnPreview
{
	public ColumnPreview(string columnName, string header, Type dataType)
	{
		ColumnName = columnName;
		Header = header;
		DataType = dataType;
	}

	public ColumnPreview(DataColumn column, string header)
	{
		ColumnName = column.ColumnName;
		Header = header;
		DataType = column.DataType;
	}
	/// <summary>
	/// These initializers run only through a constructor, so default(ColumnPreview) leaves these
	/// fields null or false.
	/// </summary>
	public string ColumnName = "";
	public string Header = "";
	public Type DataType = typeof(string);
	public List<object> Data = new();
	public bool AllowEditing = true;
}
