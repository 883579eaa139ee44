/*
 * The view model behind an import dialog that fills a target preview table from pasted text or a
 * file. A caller builds the preview columns and rows first, then supplies text or a stream. Either
 * assignment detects the source type, parses the source into a list of candidate tables and
 * selects the first one. Selecting a table pads both sides to the same column count, then copies
 * source column i into preview column i, converting to double where the preview column holds
 * doubles. Separator and encoding changes re-parse text sources and reselect the table at the same
 * position. On OK the preview DataTable is returned, otherwise null.
 */
using Avalonia.Controls;
using NPOI.SS.UserModel;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using PelvizaBaseControls.MessageBox;
using PelvizaBaseControls.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

namespace SelleRen.SmartImport
{
    public partial class SettingsSmartImport
        : ObservableObject
    {
        /// <summary>
        /// Caption and panel size passed to MessageBoxWindow.ShowPanel by both ShowDialog
        /// overloads.
        /// </summary>
        private const string title = "Импорт";
        private const double panelWidth = 1200.0;
        private const double panelHeight = 800.0;
        /// <summary>
        /// Not a layout value. The Excel and Word parsers stop scanning columns after this many
        /// consecutive empty ones. With 5, data in columns 1 and 6 is read because columns 2 to 5
        /// are only four empty ones. Data in columns 1 and 7 stops after column 6, so column 7 is
        /// never read.
        /// </summary>
        private const int Margin = 5;

        /// <summary>
        /// Target table returned by ShowDialog; its columns come from the caller's ColumnPreview
        /// array and receive the mapped source data.
        /// </summary>
        [ObservableProperty]
        private TablePreviewViewModel dataTablePreview;

        /// <summary>
        /// Candidate tables parsed from the current source; every parser clears it before
        /// refilling, so it always reflects one source and one set of options.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TableFromFileViewModel> tablesFromFile;

        /// <summary>
        /// Assigning this runs OnSelectedTableFromFileChanged, which rebuilds the whole preview
        /// mapping from the chosen table.
        /// </summary>
        [ObservableProperty]
        private TableFromFileViewModel selectedTableFromFile;

        /// <summary>
        /// Only the first assignment from null starts type detection; see OnFileStreamChanged.
        /// </summary>
        [ObservableProperty]
        private FileStream fileStream;

        /// <summary>
        /// Any change clears the detected type and re-runs detection and parsing.
        /// </summary>
        [ObservableProperty]
        private string _clipboardText;

        /// <summary>
        /// When true, UpdatedIndex resizes the preview's row count to the source; when false the
        /// preview keeps the rows it was given.
        /// </summary>
        [ObservableProperty]
        private bool _allowAddRows = true;

        /// <summary>
        /// Prompt label shown next to the table picker; OnTypeFileChanged and the Excel/Word
        /// parsers switch its wording.
        /// </summary>
        [ObservableProperty]
        private string typeTable = "Выберите лист с данными: ";
        /// <summary>
        /// Null means not yet detected; UpdateFile only sniffs the stream while this is null.
        /// </summary>
        [ObservableProperty]
        private TypeImportFile? typeFile;
        /// <summary>
        /// Used only by UpdateFileText to decode the file's bytes into text.
        /// </summary>
        [ObservableProperty]
        private EncodingFileViewModel selectedEncodingFile = EncodingFileViewModel.UTF8;
        [ObservableProperty]
        private ObservableCollection<EncodingFileViewModel> encodingFileList = EncodingFileViewModel.All;
        /// <summary>
        /// Set true only for TypeImportFile.Text, so the encoding picker is hidden for every other
        /// source.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleEncodingFile;

        /// <summary>
        /// Each separator's Value is passed to string.Split. Rows split first, then each row splits
        /// into cells.
        /// </summary>
        [ObservableProperty]
        private SeparatorFileViewModel selectedSeparatorRows = SeparatorFileViewModel.Enter;
        [ObservableProperty]
        private SeparatorFileViewModel selectedSeparatorColumns = SeparatorFileViewModel.Tab;
        [ObservableProperty]
        private ObservableCollection<SeparatorFileViewModel> separatorList = SeparatorFileViewModel.All;
        /// <summary>
        /// Shown together with the encoding picker, only for text files.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleSeparator;
        /// <summary>
        /// Null means the whole text is one table; otherwise the text is first split into several
        /// tables.
        /// </summary>
        [ObservableProperty]
        private SeparatorFileViewModel? selectedSeparatorTables;

        /// <summary>
        /// Builds the view and view model and seeds the preview from the columns. The text is
        /// assigned last because that assignment triggers parsing and selection, which map data
        /// into preview columns that must already exist.
        /// </summary>
        public static async Task<DataTable?> ShowDialog(string data, bool allowAddRow, params ColumnPreview[] columns)
        {
            SettingsSmartImportView view = new SettingsSmartImportView();

            SettingsSmartImport viewModel = new SettingsSmartImport();
            viewModel.AllowAddRows = allowAddRow;
            // Row count is the longest column's data. Columns with 3 and 5 values give 5 rows, and
            // the shorter column's rows 3 and 4 are left unset.
            int maxRows = 0;
            for (int i = 0; i < columns.Length; i++)
            {
                viewModel.DataTablePreview.AddColumn(columns[i]);
                maxRows = int.Max(columns[i].Data.Count, maxRows);
            }
            for (int i = 0; i < maxRows; i++)
            {
                // Each new row becomes the last one, which is the row SetTextCellLastRow writes
                // into for every column.
                viewModel.DataTablePreview.DataTable.Rows.Add();
                for (int j = 0; j < columns.Length; j++)
                {
                    if (i < columns[j].Data.Count)
                    {
                        viewModel.DataTablePreview.DataTable.SetTextCellLastRow(j, columns[j].Data[i] ?? "");
                    }
                }
            }
            for (int i = 0; i < columns.Length; i++)
            {
                // Columns the caller does not allow editing become read-only. UpdatedIndex leaves
                // a read-only preview DataTable column untouched.
                viewModel.DataTablePreview.Columns[i].Column.ReadOnly = !columns[i].AllowEditing;
            }
            // The property setter runs OnClipboardTextChanged, so detection, parsing and the first
            // table's mapping all happen on this line.
            viewModel.ClipboardText = data;
            view.DataContext = viewModel;

            // ShowPanel returns true for OK; any other result discards the edits and the caller
            // gets null.
            if (await MessageBoxWindow.ShowPanel(
                view,
                title,
                TypeButtonsMessageBox.OkCancel,
                panelWidth,
                panelHeight,
                true))
            {
                return viewModel.DataTablePreview.DataTable;
            }
            return null;
        }
        /// <summary>
        /// Same flow as the text overload, but the source is a file stream whose type is detected
        /// from its extension or content.
        /// </summary>
        public static async Task<DataTable?> ShowDialog(FileStream fileStream, bool allowAddRow, params ColumnPreview[] columns)
        {
            SettingsSmartImportView view = new SettingsSmartImportView();

            SettingsSmartImport viewModel = new SettingsSmartImport();
            viewModel.AllowAddRows = allowAddRow;
            int maxRows = 0;
            for (int i = 0; i < columns.Length; i++)
            {
                viewModel.DataTablePreview.AddColumn(columns[i]);
                maxRows = int.Max(columns[i].Data.Count, maxRows);
            }
            for (int i = 0; i < maxRows; i++)
            {
                viewModel.DataTablePreview.DataTable.Rows.Add();
                for (int j = 0; j < columns.Length; j++)
                {
                    if (i < columns[j].Data.Count)
                    {
                        viewModel.DataTablePreview.DataTable.SetTextCellLastRow(j, columns[j].Data[i]?? "");
                    }
                }
            }
            for (int i = 0; i < columns.Length; i++)
            {
                viewModel.DataTablePreview.Columns[i].Column.ReadOnly = !columns[i].AllowEditing;
            }
            // The preview's model starts with a null stream, so this assignment always passes
            // OnFileStreamChanged's null check and starts detection.
            viewModel.FileStream = fileStream;
            view.DataContext = viewModel;

            if (await MessageBoxWindow.ShowPanel(
                view,
                title,
                TypeButtonsMessageBox.OkCancel,
                panelWidth,
                panelHeight,
                true))
            {
                return viewModel.DataTablePreview.DataTable;
            }
            return null;
        }

        public SettingsSmartImport()
        {
            // Both objects must exist before ShowDialog adds columns or any parser fills the list.
            DataTablePreview = new TablePreviewViewModel();
            TablesFromFile = new ObservableCollection<TableFromFileViewModel>();
        }

        /// <summary>
        /// Ignores the parameter and reads the property, returning when the selection is cleared.
        /// Column alignment must run first so every source index has a matching preview column.
        /// Each source column is then numbered by position and copied into the preview column with
        /// the same index.
        /// </summary>
        partial void OnSelectedTableFromFileChanged(TableFromFileViewModel value)
        {
            if (SelectedTableFromFile == null)
            {
                return;
            }
            AddEmptyHeaders();
            for (int i = 0; i < SelectedTableFromFile.Columns.Count; i++)
            {
                ColumnTableFromFileViewModel columnFile = SelectedTableFromFile.Columns[i];
                // The number stored here is the preview column this source column feeds. After
                // alignment, source column 2 always feeds preview column 2.
                columnFile.ColumnNumber = i;
                UpdatedIndex(columnFile.ColumnNumber, columnFile.Column);
            }
            // After all columns are mapped, the table is refreshed and empty preview rows are
            // dropped.
            SelectedTableFromFile.Update();
            DataTablePreview.RemoveEmptyRows();
        }

        /// <summary>
        /// Runs detection only when the old value is null. When ReUpdateFile reopens a stream and
        /// assigns it here, the old value is non-null, so detection does not start again.
        /// </summary>
        partial void OnFileStreamChanged(FileStream? oldValue, FileStream newValue)
        {
            if (oldValue == null)
            {
                TypeFile = null;
                UpdateFile();
            }
        }

        partial void OnClipboardTextChanged(string value)
        {
            // Clearing the type first lets UpdateFile re-derive it from the new text.
            TypeFile = null;
            UpdateFile();
        }

        partial void OnTypeFileChanged(TypeImportFile? value)
        {
            // A cleared type leaves the picker visibility and label as they were.
            if (!value.HasValue)
            {
                return;
            }
            // Both pickers are hidden by default. Clipboard has no case here, so for pasted text
            // they stay hidden and the label keeps its previous text.
            IsVisibleEncodingFile = false;
            IsVisibleSeparator = false;
            switch (value)
            {
                case TypeImportFile.Word:
                    TypeTable = "Выберите таблицу с данными: ";
                    break;
                case TypeImportFile.Excel:
                    TypeTable = "Выберите лист с данными: ";
                    break;
                case TypeImportFile.DataSet:
                    TypeTable = "Выберите таблицу с данными: ";
                    break;
                case TypeImportFile.DataTable:
                    TypeTable = "Выберите таблицу с данными: ";
                    break;
                case TypeImportFile.Text:
                    IsVisibleSeparator = true;
                    IsVisibleEncodingFile = true;
                    TypeTable = "Выберите таблицу с данными: ";
                    break;
            }
        }

        partial void OnSelectedEncodingFileChanged(EncodingFileViewModel value)
        {
            // Each of the four option handlers delegates to the same re-parse-and-reselect step.
            UpdateSeparatedData();
        }

        partial void OnSelectedSeparatorTablesChanged(SeparatorFileViewModel? value)
        {
            UpdateSeparatedData();
        }

        partial void OnSelectedSeparatorRowsChanged(SeparatorFileViewModel value)
        {
            UpdateSeparatedData();
        }

        partial void OnSelectedSeparatorColumnsChanged(SeparatorFileViewModel value)
        {
            UpdateSeparatedData();
        }

        /// <summary>
        /// Separator and encoding changes re-parse only the text-based sources, then select the
        /// rebuilt table at the same position. For other types, the table list is left untouched.
        /// </summary>
        private void UpdateSeparatedData()
        {
            // IndexOf gives -1 when the selection is no longer in the list; the check below then
            // falls back to the first table.
            int indexSelect = SelectedTableFromFile == null ? 0 : TablesFromFile.IndexOf(SelectedTableFromFile);
            if (TypeFile == TypeImportFile.Text)
            {
                UpdateFileText();
            }
            if (TypeFile == TypeImportFile.Clipboard)
            {
                UpdateTextClipboard();
            }
            // The index is kept when still valid. If the third table (index 2) was selected and a
            // new separator yields only two tables, the first table is selected instead. With an
            // empty list, FirstOrDefault gives null, which clears the preview mapping.
            SelectedTableFromFile = indexSelect >= 0 && indexSelect < TablesFromFile.Count ? TablesFromFile[indexSelect]
                : TablesFromFile.FirstOrDefault();
        }

        /// <summary>
        /// Drops empty columns from both the source and the preview, then pads the narrower side
        /// with empty columns until the counts match. With 5 source columns and 3 preview columns,
        /// the preview gets 2 empty columns.
        /// </summary>
        public void AddEmptyHeaders()
        {
            if (SelectedTableFromFile == null)
            {
                return;
            }
            for (int i = 0; i < SelectedTableFromFile.Columns.Count; i++)
            {
                if (SelectedTableFromFile.Columns[i].IsEmpty)
                {
                    SelectedTableFromFile.RemoveColumn(SelectedTableFromFile.Columns[i]);
                    // Removing shifts the following columns down one index, so the same index is
                    // checked again.
                    i--;
                }
            }
            for (int i = 0; i < DataTablePreview.Columns.Count; i++)
            {
                if (DataTablePreview.Columns[i].IsEmpty)
                {
                    DataTablePreview.Columns.RemoveAt(i);
                    i--;
                }
            }
            // Only one of these two loops can run, since after the first the counts are equal or
            // the source is wider.
            while (SelectedTableFromFile.Columns.Count < DataTablePreview.Columns.Count)
            {
                SelectedTableFromFile.AddEmptyColumn();
            }
            while (SelectedTableFromFile.Columns.Count > DataTablePreview.Columns.Count)
            {
                DataTablePreview.AddEmptyColumn();
            }
        }

        /// <summary>
        /// Copies one source column, found by ColumnName in the selected table's DataTableView,
        /// into the preview column at indexColumnPreview. It returns early for a bad index, an
        /// empty or read-only preview column, no selection or no matching source column.
        /// </summary>
        public void UpdatedIndex(int indexColumnPreview, DataColumn? column)
        {
            if (column == null)
                return;
            if (indexColumnPreview < 0)
                return;
            if (indexColumnPreview >= DataTablePreview.Columns.Count)
                return;
            if (SelectedTableFromFile == null)
                return;
            if (DataTablePreview.Columns[indexColumnPreview].IsEmpty)
                return;
            if (DataTablePreview.DataTable.Columns[indexColumnPreview].ReadOnly)
                return;
            int indexTableFileview = -1;
            // The loop does not stop at the first match, so if names repeat the last matching
            // column wins.
            for (int i = 0; i < SelectedTableFromFile.DataTableView.Columns.Count; i++)
            {
                if (SelectedTableFromFile.DataTableView.Columns[i].ColumnName == column.ColumnName)
                {
                    indexTableFileview = i;
                }
            }
            if (indexTableFileview < 0)
                return;

            // Refreshed before reading IndexesSelectedRows and DataTableView so the counts below
            // are current.
            SelectedTableFromFile.Update();

            if (AllowAddRows)
            {
                // More than one selected row means only the selected rows are imported. A single
                // selected row is treated like none, and every source row is imported.
                if (SelectedTableFromFile.IndexesSelectedRows.Count > 1)
                {
                    while (SelectedTableFromFile.IndexesSelectedRows.Count > DataTablePreview.DataTable.Rows.Count)
                    {
                        DataTablePreview.DataTable.Rows.Add();
                    }
                    while (SelectedTableFromFile.IndexesSelectedRows.Count < DataTablePreview.DataTable.Rows.Count)
                    {
                        // Surplus rows are removed from the top. With 10 preview rows and 3
                        // selected rows, the first 7 are removed.
                        DataTablePreview.DataTable.Rows.RemoveAt(0);
                    }
                }
                else
                {
                    while (SelectedTableFromFile.DataTableView.Rows.Count > DataTablePreview.DataTable.Rows.Count)
                    {
                        DataTablePreview.DataTable.Rows.Add();
                    }
                    while (SelectedTableFromFile.DataTableView.Rows.Count < DataTablePreview.DataTable.Rows.Count)
                    {
                        DataTablePreview.DataTable.Rows.RemoveAt(0);
                    }
                }
            }
            // A source column not marked for import blanks its preview column instead of copying.
            if (!SelectedTableFromFile.Columns[indexTableFileview].IsImport)
            {
                for (int j = 0; j < DataTablePreview.DataTable.Rows.Count; j++)
                {
                    DataTablePreview.DataTable.SetTextCell(indexColumnPreview, j, "");
                }
            }
            else if (SelectedTableFromFile.IndexesSelectedRows.Count > 1)
            {
                // Selected rows are packed together: if source rows 4 and 7 are selected, they
                // land in preview rows 0 and 1. The column is blanked first so stale values don't
                // survive below them.
                int indexRow = 0;
                for (int j = 0; j < DataTablePreview.DataTable.Rows.Count; j++)
                {
                    DataTablePreview.DataTable.SetTextCell(indexColumnPreview, j, "");
                }
                for (int i = 0; i < SelectedTableFromFile.IndexesSelectedRows.Count; i++)
                {
                    int index = SelectedTableFromFile.IndexesSelectedRows[i];
                    object? value = SelectedTableFromFile.DataTableView.GetTextCell(column, index);
                    // A double column only receives values that ValueToDouble accepts; a value it
                    // rejects leaves that cell blank.
                    if(DataTablePreview.Columns[indexColumnPreview].Column.DataType == typeof(double))
                    {
                        if (Tools.ValueToDouble(value, out double valueDouble))
                        {
                            DataTablePreview.DataTable.SetTextCell(indexColumnPreview, indexRow, valueDouble);
                        }
                    }
                    else
                    {
                        DataTablePreview.DataTable.SetTextCell(indexColumnPreview, indexRow, value?.ToString()?? "");
                    }
                    indexRow++;
                }
            }
            else
            {
                // Each target cell is blanked before it is written, so a failed double conversion
                // still clears the old value.
                for (int j = 0; j < SelectedTableFromFile.DataTableView.Rows.Count; j++)
                {
                    DataTablePreview.DataTable.SetTextCell(indexColumnPreview, j, "");
                    object? value = SelectedTableFromFile.DataTableView.GetTextCell(column, j);
                    if (DataTablePreview.Columns[indexColumnPreview].Column.DataType == typeof(double))
                    {
                        if (Tools.ValueToDouble(value, out double valueDouble))
                        {
                            DataTablePreview.DataTable.SetTextCell(indexColumnPreview, j, valueDouble);
                        }
                    }
                    else
                    {
                        DataTablePreview.DataTable.SetTextCell(indexColumnPreview, j, value?.ToString() ?? "");
                    }
                }
            }
            // Trims trailing rows whose cells all read as empty strings, working up from the
            // bottom and stopping at the first row with any text. Empty rows between filled rows
            // stay.
            for (int i = DataTablePreview.DataTable.Rows.Count - 1; i >= 0; i--)
            {
                bool allEmpty = true;
                for (int j = 0; j < DataTablePreview.DataTable.Columns.Count; j++)
                {
                    if (DataTablePreview.DataTable.GetTextCell(j, i) != string.Empty)
                    {
                        allEmpty = false;
                        break;
                    }
                }
                if (allEmpty)
                {
                    DataTablePreview.DataTable.Rows.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Re-parses the current source with the detected type, then restores the selection by
        /// position. For pasted text it returns straight after re-parsing, so no selection is
        /// restored on that path.
        /// </summary>
        private void ReUpdateFile()
        {
            int indexSelect = 0;
            if (SelectedTableFromFile != null)
            {
                try
                {
                    indexSelect = TablesFromFile.IndexOf(SelectedTableFromFile);
                }
                catch { }
            }

            // Pasted text takes precedence over a file when both are set.
            if (ClipboardText != null)
            {
                UpdateTextClipboard();
                return;
            }
            if (FileStream == null)
            {
                return;
            }
            string? path;
            try
            {
                // The stream is rewound so every parser reads from the start. If seeking throws,
                // for example because the stream is closed, the file is reopened by its Name. If
                // reopening fails too, nothing is re-parsed and the table list is left as it was.
                FileStream.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                try
                {
                    path = FileStream.Name;
                    FileStream = new FileStream(path, FileMode.Open);
                    FileStream.Seek(0, SeekOrigin.Begin);
                }
                catch
                {
                    return;
                }
            }
            // Clipboard and a null type match no case here, so nothing is parsed for them on this
            // path.
            switch (TypeFile)
            {
                case TypeImportFile.Word:
                    UpdateFileWord();
                    break;
                case TypeImportFile.Excel:
                    UpdateFileExcel();
                    break;
                case TypeImportFile.DataSet:
                    UpdateFileDataSet();
                    break;
                case TypeImportFile.DataTable:
                    UpdateFileDataTable();
                    break;
                case TypeImportFile.Text:
                    UpdateFileText();
                    break;
            }
            if (indexSelect >= 0 && indexSelect < TablesFromFile.Count)
            {
                SelectedTableFromFile = TablesFromFile[indexSelect];
            }
        }

        /// <summary>
        /// Detects the source type, then parses and selects the first table. Pasted text is marked
        /// Clipboard. A file is judged by its extension, then by trying DataSet XML, then DataTable
        /// XML, then plain text. Setting TypeFile runs OnTypeFileChanged, which updates the label
        /// and the picker visibility.
        /// </summary>
        private void UpdateFile()
        {
            if (ClipboardText != null)
            {
                TypeFile = TypeImportFile.Clipboard;
            }
            if (FileStream != null)
            {
                // GetExtension returns the dot with the name, so ".xlsx" becomes "xlsx" after the
                // dot is removed. The match is case-sensitive, so ".XLSX" falls through to the XML
                // probes.
                string type = Path.GetExtension(FileStream.Name);
                if (type.Contains('.'))
                {
                    type = type.Remove(type.IndexOf('.'), 1);
                }
                // Detection only runs while the type is unknown, so a type already set, including
                // Clipboard, is kept.
                if (!TypeFile.HasValue)
                {
                    switch (type)
                    {
                        case "docx":
                            TypeFile = TypeImportFile.Word;
                            break;
                        case "xlsx":
                            TypeFile = TypeImportFile.Excel;
                            break;
                        default:
                            // Each probe rewinds and tries a full read; any exception just leaves
                            // the type null for the next probe. The parsed data is discarded here
                            // and read again later.
                            try
                            {
                                FileStream.Seek(0, SeekOrigin.Begin);
                                DataSet dataSet = new DataSet();
                                dataSet.ReadXml(FileStream);
                                TypeFile = TypeImportFile.DataSet;
                            }
                            catch { }
                            break;
                    }
                    if (!TypeFile.HasValue)
                    {
                        try
                        {
                            FileStream.Seek(0, SeekOrigin.Begin);
                            DataTable dataTable = new DataTable();
                            dataTable.ReadXml(FileStream);
                            TypeFile = TypeImportFile.DataTable;
                        }
                        catch { }
                    }
                    if (!TypeFile.HasValue)
                    {
                        try
                        {
                            // This probe succeeds whenever the whole file can be read, so text is
                            // the fallback for any readable file that is not a recognised XML
                            // format.
                            FileStream.Seek(0, SeekOrigin.Begin);
                            byte[] data = new byte[FileStream.Length];
                            FileStream.Seek(0, SeekOrigin.Begin);
                            FileStream.Read(data, 0, data.Length);
                            TypeFile = TypeImportFile.Text;
                        }
                        catch { }
                    }
                }
            }
            // This final selection overrides the position ReUpdateFile restored, so a new source
            // always starts on its first table.
            ReUpdateFile();
            SelectedTableFromFile = TablesFromFile.Count > 0 ? TablesFromFile[0] : null;
        }

        /// <summary>
        /// Clears the list before checking the type, so a non-Clipboard type leaves it empty. The
        /// text is split into tables, then rows, then cells. Columns named "1", "2" and so on are
        /// added when a row is wider than any before it. If row 0 has one cell and row 1 has three,
        /// columns "2" and "3" appear at row 1, and row 0's cells there stay unset.
        /// </summary>
        private void UpdateTextClipboard()
        {
            if (ClipboardText == null)
                return;
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.Clipboard)
                return;
            string[] tablesData;
            if (SelectedSeparatorTables != null)
            {
                tablesData = ClipboardText.Split(SelectedSeparatorTables.Value);
            }
            else
            {
                tablesData = [ClipboardText];
            }
            for (int i = 0; i < tablesData.Length; i++)
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                tableFromFileViewModel.Name = "Таблица №" + (i + 1).ToString();
                string[] rowsData = tablesData[i].Split(SelectedSeparatorRows.Value);
                for (int j = 0; j < rowsData.Length; j++)
                {
                    // The row is added before its cells are split, so index j always refers to the
                    // row being filled.
                    tableFromFileViewModel.DataTable.Rows.Add();
                    string[] cellsData = rowsData[j].Split(SelectedSeparatorColumns.Value);
                    for (int k = 0; k < cellsData.Length; k++)
                    {
                        if (tableFromFileViewModel.Columns.Count <= k)
                        {
                            tableFromFileViewModel.AddColumn((k + 1).ToString());
                        }
                        tableFromFileViewModel.DataTable.Rows[j].SetField(k, cellsData[k]);
                    }
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
        /// <summary>
        /// Same table, row and cell splitting as the pasted-text parser, but the text comes from
        /// the file's bytes decoded with the selected encoding. An empty file leaves the list
        /// empty.
        /// </summary>
        private void UpdateFileText()
        {
            if (FileStream == null)
            {
                return;
            }
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.Text)
                return;
            // Rewinds before reading because earlier detection or parsing may have left the
            // position at the end.
            FileStream.Seek(0, SeekOrigin.Begin);
            byte[] data = new byte[FileStream.Length];
            FileStream.Read(data, 0, data.Length);
            if (data.Length == 0)
            {
                return;
            }
            string dataText = SelectedEncodingFile.Encoding.GetString(data);
            string[] tablesData;
            if (SelectedSeparatorTables != null)
            {
                tablesData = dataText.Split(SelectedSeparatorTables.Value);
            }
            else
            {
                tablesData = [dataText];
            }
            for (int i = 0; i < tablesData.Length; i++)
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                tableFromFileViewModel.Name = "Таблица №" + (i + 1).ToString();
                string[] rowsData = tablesData[i].Split(SelectedSeparatorRows.Value);
                for (int j = 0; j < rowsData.Length; j++)
                {
                    tableFromFileViewModel.DataTable.Rows.Add();
                    string[] cellsData = rowsData[j].Split(SelectedSeparatorColumns.Value);
                    for (int k = 0; k < cellsData.Length; k++)
                    {
                        if (tableFromFileViewModel.Columns.Count <= k)
                        {
                            tableFromFileViewModel.AddColumn((k + 1).ToString());
                        }
                        tableFromFileViewModel.DataTable.Rows[j].SetField(k, cellsData[k]);
                    }
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
        /// <summary>
        /// One candidate table per table in the XML DataSet, named by its TableName. Internal
        /// column names are "1", "2" and so on, with the XML column name as the Header. Every value
        /// is stored as its ToString() text, and a cell that throws is skipped. It does not rewind;
        /// ReUpdateFile seeks to the start before calling it.
        /// </summary>
        private void UpdateFileDataSet()
        {
            if (FileStream == null)
            {
                return;
            }
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.DataSet)
                return;

            DataSet dataSet = new DataSet();
            dataSet.ReadXml(FileStream);
            foreach (DataTable table in dataSet.Tables)
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                tableFromFileViewModel.Name = table.TableName;

                for (int i = 0; i < table.Columns.Count; i++)
                {
                    tableFromFileViewModel.AddColumn((i + 1).ToString()).Header = table.Columns[i].ColumnName;
                }
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    tableFromFileViewModel.DataTable.Rows.Add();
                }
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        try
                        {
                            object? value = table.Rows[i].ItemArray[j];
                            tableFromFileViewModel.DataTable.Rows[i].SetField(j, value?.ToString());
                        }
                        catch { }
                    }
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
        /// <summary>
        /// Same conversion as the DataSet parser, for a single XML DataTable, without the per-cell
        /// exception guard.
        /// </summary>
        private void UpdateFileDataTable()
        {
            if (FileStream == null)
            {
                return;
            }
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.DataTable)
                return;

            DataTable dataTable = new DataTable();
            dataTable.ReadXml(FileStream);
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                tableFromFileViewModel.Name = dataTable.TableName;

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    tableFromFileViewModel.AddColumn((i + 1).ToString()).Header = dataTable.Columns[i].ColumnName;
                }
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    tableFromFileViewModel.DataTable.Rows.Add();
                }
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        object? value;
                        value = dataTable.Rows[i].ItemArray[j];
                        tableFromFileViewModel.DataTable.Rows[i].SetField(j, value?.ToString());
                    }
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
        /// <summary>
        /// One candidate table per workbook sheet, named by the sheet name, read through NPOI's
        /// XSSFWorkbook. Columns are scanned from the left until Margin consecutive empty ones are
        /// found. A column counts as empty when GetTextCell returns null for every row from
        /// FirstRowNum to LastRowNum. Empty columns are skipped, so the names that are added keep
        /// the sheet position.
        /// </summary>
        private void UpdateFileExcel()
        {
            if (FileStream == null)
            {
                return;
            }
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.Excel)
                return;


            TypeTable = "Выберите лист с данными: ";
            IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(FileStream, false);
            for (int sheetIndex = 0; sheetIndex < workbook.NumberOfSheets; sheetIndex++)
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                ISheet sheet = workbook.GetSheetAt(sheetIndex);
                tableFromFileViewModel.Name = sheet.SheetName;
                int emptyColumnCount = 0;
                int columnIndex = 0;
                while (emptyColumnCount < Margin)
                {
                    bool isEmpty = true;
                    for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                    {
                        if (sheet.GetTextCell(columnIndex, i, out Type? type) != null)
                        {
                            isEmpty = false;
                        }
                    }
                    if (isEmpty)
                    {
                        emptyColumnCount++;
                    }
                    else
                    {
                        emptyColumnCount = 0;
                        // The name comes from ExtensionsExcel.GetExcelColumnNameIndexOf with a
                        // 1-based index; the same name is used below to address the cell.
                        string nameColumn = ExtensionsExcel.GetExcelColumnNameIndexOf(columnIndex + 1);
                        tableFromFileViewModel.AddColumn(nameColumn);

                        for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                        {
                            object? value = sheet.GetTextCell(columnIndex, i, out Type? type);
                            // Rows are indexed by sheet row number, so when FirstRowNum is 2, rows
                            // 0 and 1 are added blank before the first value.
                            while (i >= tableFromFileViewModel.DataTable.Rows.Count)
                            {
                                tableFromFileViewModel.DataTable.Rows.Add();
                            }
                            tableFromFileViewModel.DataTable.Rows[i].SetField(nameColumn, value?.ToString());
                        }
                    }
                    columnIndex++;
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
        /// <summary>
        /// One candidate table per Word table, named by its 1-based position, read through NPOI's
        /// XWPFDocument. Columns are scanned like the Excel sheets, with Margin consecutive empty
        /// columns ending the scan. A column is empty when every cell is null or an empty string.
        /// Columns are named "1", "2" and so on by position, so gaps in the numbering show skipped
        /// columns.
        /// </summary>
        private void UpdateFileWord()
        {
            if (FileStream == null)
            {
                return;
            }
            TablesFromFile.Clear();
            if (TypeFile != TypeImportFile.Word)
                return;
            TypeTable = "Выберите таблицу с данными: ";
            XWPFDocument document = new XWPFDocument(FileStream);
            for (int iTable = 0; iTable < document.Tables.Count; iTable++)
            {
                TableFromFileViewModel tableFromFileViewModel = new TableFromFileViewModel(this);
                tableFromFileViewModel.Name = (iTable + 1).ToString();
                XWPFTable table = document.Tables[iTable];
                int emptyColumnCount = 0;
                int columnIndex = 0;
                {
                    // Looks at the body element just before the table. If it is a paragraph
                    // containing "Таблица", its text is appended to the name. Any failure, such as
                    // a table at the very start, keeps the numeric name.
                    int tablePosition = document.GetPosOfTable(table);
                    try
                    {
                        XWPFParagraph previousParagraph = document.Paragraphs[document.GetParagraphPos(tablePosition - 1)];
                        if (previousParagraph.Text.Contains("Таблица"))
                        {
                            tableFromFileViewModel.Name += " - " + previousParagraph.Text;
                        }
                    }
                    catch { }
                }
                while (emptyColumnCount < Margin)
                {
                    bool isEmpty = true;
                    for (int i = 0; i < table.NumberOfRows; i++)
                    {
                        string? cell = table.GetTextCell(columnIndex, i);
                        if (cell != null && cell != string.Empty)
                        {
                            isEmpty = false;
                        }
                    }
                    if (isEmpty)
                    {
                        emptyColumnCount++;
                    }
                    else
                    {
                        emptyColumnCount = 0;
                        string nameColumn = (columnIndex + 1).ToString();
                        tableFromFileViewModel.AddColumn(nameColumn);

                        for (int i = 0; i < table.NumberOfRows; i++)
                        {
                            string? value = table.GetTextCell(columnIndex, i);
                            // Adds a row when this table row index has no row yet, so source row i
                            // maps to row i.
                            if (i >= tableFromFileViewModel.DataTable.Rows.Count)
                            {
                                tableFromFileViewModel.DataTable.Rows.Add();
                            }
                            tableFromFileViewModel.DataTable.Rows[i].SetField(nameColumn, value?.ToString());
                        }
                    }
                    columnIndex++;
                }
                TablesFromFile.Add(tableFromFileViewModel);
            }
        }
    }
}
