using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Eremex.AvaloniaUI.Controls.DataGrid;
using Eremex.AvaloniaUI.Controls.Editors;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PelvizaBaseControls.Extensions;
using SelleRen.SmartImport;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using PelvizaBaseControls;
using System.Collections.Generic;
using Avalonia.Markup.Xaml.Templates;
using System.Linq;

namespace SelleRen;

/// <summary>
/// Представляет модель представления для работы с данными, основанную на таблицах DataTable и управлении через команды
/// </summary>
public partial class TableDataViewModel : ObservableObject
{
    /// <summary>
    /// Действие очистки значений в таблице
    /// </summary>
    [ObservableProperty]
    private System.Action clear;

    /// <summary>
    /// Количество группировок в таблице
    /// </summary>
    [ObservableProperty]
    private int groupCount;

    /// <summary>
    /// Разрешена ли строка для добавления новых значений
    /// </summary>
    [ObservableProperty]
    private bool allowEditableRow;

    /// <summary>
    /// Идет ли изменение данных в таблице
    /// </summary>
    [ObservableProperty]
    private bool isEditing;

    /// <summary>
    /// Таблица данных модели типа <see cref="DataTable"/>
    /// </summary>
    [ObservableProperty]
    private DataTable dataTable = new DataTable();

    /// <summary>
    /// Коллекция столбцов таблицы представлены типом <see cref="ColumnTableDataViewModel"/>
    /// </summary>
    [ObservableProperty]
    ObservableCollection<ColumnTableDataViewModel> columns = new ObservableCollection<ColumnTableDataViewModel>();

    /// <summary>
    /// Устанавливает оболочку моедли под указзанное имя <see cref="DataTable"/>
    /// </summary>
    /// <param name="name">Имя</param>
    /// <returns>Данный экземпляр для построения принципом декоратора</returns>
    public TableDataViewModel SetSaveTableName(string name)
    {
        DataTable.TableName = name;
        return this;
    }

    /// <summary>
    /// Оповестить о начале и окончании изменения данных в таблице
    /// </summary>
    public void Update()
    {
        // This does an empty begin and end pair, only to make listeners refresh.
        BeginDataUpdate.Invoke();
        EndDataUpdate.Invoke();
    }

    /// <summary>
    /// Событие косвенного оповещения об изменения значения
    /// </summary>
    /// <param name="value"></param>
    partial void OnGroupCountChanging(int value)
    {
        // GroupCount changes are wrapped in begin and end notifications so a bound grid can
        // regroup in one batch.
        BeginDataUpdate.Invoke();
    }

    /// <summary>
    /// Событие косвенного оповещения об изменения значения
    /// </summary>
    /// <param name="value"></param>
    partial void OnGroupCountChanged(int value)
    {
        EndDataUpdate.Invoke();
    }

    /// <summary>
    /// Событие косвенного оповещения об изменения значения
    /// </summary>
    /// <param name="value"></param>
    partial void OnAllowEditableRowChanged(bool value)
    {
        // Each switch to true appends another blank row. Turning the flag off does not remove the
        // row that was added.
        if (value)
            Rows.Add();
    }

    /// <summary>
    /// Свойство видимости управляющего элемента
    /// </summary>
    [ObservableProperty]
    private bool isVisible = true;

    /// <summary>
    /// Таблица значений в исходном представлении <see cref=" DataRowCollection "/>
    /// </summary>
    public DataRowCollection Rows => DataTable.Rows;

    /// <summary>
    /// Количество записанных значений в таблицу в виде целочисленного значения
    /// </summary>
    public int Count => DataTable.Rows.Count;

    /// <summary>
    /// Последний индекс в таблице данных модели типа <see cref="DataTable"/>
    /// </summary>
    public int LastIndex => DataTable.Rows.Count - 1;

    /// <summary>
    /// Заголовок модели представления таблицы
    /// </summary>
    [ObservableProperty]
    string header = "Результаты";

    /// <summary>
    /// Коллекция для создания и настройки быстрых фильтраций для столбцов
    /// </summary>
    public ObservableCollection<FilterDataTable> Filters { get; private set; } = new ObservableCollection<FilterDataTable>();

    /// <summary>
    /// Коллекция для обработки и настройки функции нажатий на ячейки таблицы
    /// </summary>
    public ObservableCollection<CellClick> CellClicks { get; private set; } = new ObservableCollection<CellClick>();

    /// <summary>
    /// Очистить столбцы и данные таблицы
    /// </summary>
    public void ClearAll()
    {
        Columns.Clear();
        string name = DataTable.TableName;
        // The new table keeps the name but has no DataSet and no handlers from the old instance,
        // such as the RowChanged handler set in the constructor.
        DataTable = new DataTable(name);
    }

    /// <summary>
    /// Событие для оповещения о начале изменения данных в таблицу
    /// </summary>
    [ObservableProperty]
    System.Action beginDataUpdate = () => { };

    /// <summary>
    /// Событие для оповещения об окончания изменения данных в таблице
    /// </summary>
    [ObservableProperty]
    System.Action endDataUpdate = () => { };

    /// <summary>
    /// Событие прверки формата или значения в ячейках таблицы, которые приходят в иностранном представлении
    /// </summary>
    [ObservableProperty]
    Func<DataGridValidateCellValueEventArgs, string> validate = a => null;

    /// <summary>
    /// Событие для оповещения об окончания импорта данных
    /// </summary>
    [ObservableProperty]
    System.Action endDataImport = () => { };

    /// <summary>
    /// Событие для валидации значений после иностранного импорта
    /// </summary>
    [ObservableProperty]
    System.Action doValidate = () => { };

    /// <summary>
    /// Конструктор для инициализации модели типа <see cref="TableDataViewModel"/>
    /// </summary>
    public TableDataViewModel()
    {
        ExtensionsImport = new ObservableCollection<ExtensionImport>();
        ExtensionsExport = new ObservableCollection<ExtensionExport>();
        DataTable = new DataTable();
        DataTable.RowChanged += (s, a) =>
        {
        };
        ResetExtensions();
        Clear = new System.Action(() =>
        {
            // The blank entry row is added again after clearing so that editing can continue.
            DataTable.Rows.Clear();
            if (AllowEditableRow)
                Rows.Add();
        });
    }

    /// <summary>
    /// Полуить <see cref="DataTable"/> с важными столбцами
    /// </summary>
    /// <param name="isOnlyVisible">Только видимые</param>
    /// <returns></returns>
    public DataTable GetCopyDataTable(bool isOnlyVisible = false)
    {
        DataTable dt = new DataTable();
        dt.TableName = DataTable.TableName;
        for (int j = 0; j < DataTable.Columns.Count; j++)
        {
            // Columns is indexed with the same position as DataTable.Columns, so the two
            // collections must stay the same length and order. AddColumn and RemoveColumn keep
            // them in step.
            if (Columns[j].IsVisible || !isOnlyVisible)
            {
                dt.Columns.Add(Columns[j].DataTableColumn.ColumnName);
            }
        }

        for (int i = 0; i < Rows.Count; i++)
        {
            bool isAddRow = false;
            // A row is added in the copy only when it has at least one column. With isOnlyVisible
            // and every column hidden, the copy has no columns and no rows.
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                if (!isAddRow)
                {
                    isAddRow = true;
                    dt.Rows.Add();
                }
                // Values are copied as text through the cell helpers. Typed values become strings
                // in the copy.
                dt.SetTextCellLastRow(j, DataTable.GetTextCell(dt.Columns[j].ColumnName, i));
            }
        }
        return dt;
    }

    /// <summary>
    /// Полуить <see cref="DataTable"/> с важными столбцами
    /// </summary>
    /// <param name="isOnlyVisible">Только видимые</param>
    /// <returns></returns>
    public DataTable GetCopyDataTableOnlyDouble(bool isOnlyVisible = true)
    {
        DataTable dt = new DataTable();
        dt.TableName = DataTable.TableName;
        for (int j = 0; j < DataTable.Columns.Count; j++)
        {
            if (Columns[j].IsVisible || !isOnlyVisible)
            {
                dt.Columns.Add(Columns[j].DataTableColumn.ColumnName);
            }
        }

        for (int i = 0; i < Rows.Count; i++)
        {
            bool isAddRow = false;
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                // The source column is looked up by name because hidden columns make positions in
                // the copy differ from those in the source.
                if (Rows[i].ItemArray[DataTable.Columns.IndexOf(dt.Columns[j].ColumnName)].ValueToDouble(out double value))
                {
                    // A row is created on the first parsable value, so rows with no numeric cell
                    // are left out. Cells that cannot be parsed stay DBNull.
                    if (!isAddRow)
                    {
                        isAddRow = true;
                        dt.Rows.Add();
                    }
                    int last = dt.Rows.Count - 1;
                    // The copy's columns are untyped (string), so the double is stored as text.
                    dt.Rows[last].SetField(j, value);
                }
            }
        }
        return dt;
    }

    /// <summary>
    /// Установить значения таблицы в <see cref="DataTable"/> как основные
    /// </summary>
    /// <param name="data">Значения в таблице</param>
    /// <returns>Успешно ли установлены значения</returns>
    public async Task<bool> SetDataTable(DataTable? data)
    {
        if (data == null)
            return false;
        IsEditing = true;
        BeginDataUpdate.Invoke();
        DataTable.Rows.Clear();
        for (int i = 0; i < data.Rows.Count; i++)
        {
            int indexRow = DataTable.Rows.Count;
            DataTable.Rows.Add();
            int countHideColumn = 0;
            for (int j = 0; j < data.Columns.Count; j++)
            {
                if (j < DataTable.Columns.Count)
                {
                    bool ReadOnly = false;
                    if (Columns.Count > j)
                    {
                        // Hidden columns from the shifted position on are skipped, so two of them
                        // side by side take no data.
                        while (Columns.Count > j + countHideColumn && !Columns[j + countHideColumn].IsVisible)
                        {
                            countHideColumn++;
                        }
                        // This index can run past the visible range, and the check below then
                        // skips the rest of the row. The bound on j above uses DataTable.Columns
                        // and not this shifted index.
                        int IndexColumnsWithoutHide = j + countHideColumn;
                        if (Columns.Count > IndexColumnsWithoutHide)
                        {
                            if (Columns[IndexColumnsWithoutHide].DataTableColumn.ReadOnly)
                            {
                                ReadOnly = true;
                                // A read-only DataColumn rejects writes even from code, so the
                                // flag is lifted for this cell and put back after it. A return or
                                // exception between here and the restore leaves the column
                                // writable.
                                Columns[IndexColumnsWithoutHide].DataTableColumn.ReadOnly = false;
                            }
                            if (data.Rows[i].ItemArray[j] != null)
                            {
                                if (Columns[IndexColumnsWithoutHide].TypeColumn == TypeCustomColumn.Double)
                                {
                                    if (data.Rows[i].ItemArray[j].ValueToDouble(out double value))
                                        DataTable.Rows[indexRow].SetField(Columns[IndexColumnsWithoutHide].DataTableColumn, value);
                                }
                                // A value that does not parse leaves a Double cell empty. Columns of
                                // neither kind take the raw value, and a failing write is swallowed.
                                else if (Columns[IndexColumnsWithoutHide].TypeColumn == TypeCustomColumn.ListObject)
                                {
                                    object v = await Columns[IndexColumnsWithoutHide].CheckImportObject(data.Rows[i].ItemArray[j]);
                                    if (v == null)
                                    {
                                        // A single value the column cannot accept drops every row
                                        // imported so far and returns false, after the update is
                                        // ended and the column made read-only again.
                                        DataTable.Rows.Clear();
                                        if (ReadOnly)
                                            Columns[IndexColumnsWithoutHide].DataTableColumn.ReadOnly = true;
                                        IsEditing = false;
                                        EndDataUpdate.Invoke();
                                        return false;
                                    }
                                    DataTable.Rows[indexRow].SetField(Columns[IndexColumnsWithoutHide].DataTableColumn, v);
                                }
                                else
                                {
                                    try
                                    {
                                        // This writes by position in the row, while the branches
                                        // above write by DataColumn. Both point at the same column
                                        // only because Columns and DataTable.Columns are kept in
                                        // the same order.
                                        DataTable.Rows[indexRow].SetField(IndexColumnsWithoutHide, data.Rows[i].ItemArray[j]);
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (ReadOnly)
                                {
                                    Columns[IndexColumnsWithoutHide].DataTableColumn.ReadOnly = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        IsEditing = false;
        EndDataUpdate.Invoke();
        // EndDataImport is called after EndDataUpdate, so its handler sees the finished rows. It
        // runs before the editable row is appended.
        EndDataImport();
        // The blank entry row is appended only after the import, so it is always the last row and
        // is not overwritten by imported data.
        if (AllowEditableRow)
            DataTable.Rows.Add();
        return true;
    }

    /// <summary>
    /// Установить значения таблицы в <see cref="DataTable"/> как основные
    /// Допускаются только столбцы, которые есть в таблице
    /// </summary>
    /// <param name="data">Значения в таблице</param>
    /// <returns>Успешно ли установлены значения</returns>
    public async Task<bool> SetDataTableOnlyContainsColumns(DataTable? data)
    {
        if (data == null)
            return false;
        IsEditing = true;
        BeginDataUpdate.Invoke();
        DataTable.Rows.Clear();
        for (int i = 0; i < data.Rows.Count; i++)
        {
            int indexRow = DataTable.Rows.Count;
            DataTable.Rows.Add();
            for (int j = 0; j < data.Columns.Count; j++)
            {
                for (int z = 0; z < Columns.Count; z++)
                {
                    // Matching is by exact ColumnName, the tag given to AddColumn, and not by
                    // caption. Source columns with no match are ignored, and unmatched target
                    // columns stay empty. A name present in both tables costs one pass over
                    // Columns for each source column.
                    if (Columns[z].DataTableColumn.ColumnName == data.Columns[j].ColumnName)
                    {
                        bool ReadOnly = false;
                        if (Columns[z].DataTableColumn.ReadOnly)
                        {
                            ReadOnly = true;
                            Columns[z].DataTableColumn.ReadOnly = false;
                        }
                        // For double columns a value that cannot be parsed falls through to the
                        // raw write in the else branch. A DataColumn typed double then throws on
                        // text, and here that exception is not caught.
                        if (Columns[z].DataTableColumn.DataType == typeof(double) && data.Rows[i].ItemArray[j] != null && data.Rows[i].ItemArray[j].ValueToDouble(out double value))
                            DataTable.Rows[indexRow].SetField(Columns[z].DataTableColumn, value);
                        else
                            DataTable.Rows[indexRow].SetField(Columns[z].DataTableColumn, data.Rows[i].ItemArray[j]);

                        // ListObject columns first take the raw value and then have it replaced by
                        // the checked one. A null from the check aborts the whole import, as in
                        // SetDataTable.
                        if (Columns[z].TypeColumn == TypeCustomColumn.ListObject)
                        {
                            object v = await Columns[z].CheckImportObject(data.Rows[i].ItemArray[j]);
                            if (v == null)
                            {
                                DataTable.Rows.Clear();
                                if (ReadOnly)
                                    Columns[z].DataTableColumn.ReadOnly = true;
                                IsEditing = false;
                                EndDataUpdate.Invoke();
                                return false;
                            }
                            DataTable.Rows[indexRow].SetField(Columns[z].DataTableColumn, v);
                        }
                        if (ReadOnly)
                        {
                            Columns[z].DataTableColumn.ReadOnly = true;
                        }
                    }
                }
            }
        }
        IsEditing = false;
        EndDataUpdate.Invoke();
        EndDataImport();
        if (AllowEditableRow)
            DataTable.Rows.Add();
        return true;
    }

    /// <summary>
    /// Добавить новый столби в <see cref="DataTable"/>
    /// </summary>
    /// <param name="tag">Тэг <see cref="string"/> 
    /// <br>Используется для определения имени столбца <see cref="DataTable.Columns.Add"/></br>
    /// </param>
    /// <param name="header">Заголовок <see cref="string"/> </param>
    /// <param name="toolTip">ПодсказкаПри наведении мыши <see cref="string"/> </param>
    /// <returns>Созданный столбец типом <see cref="ColumnTableDataViewModel"/> для последующей работы с ним</returns>
    public ColumnTableDataViewModel AddColumn(string tag, string header, string toolTip)
    {
        var res = AddColumn(tag, header, (TypeCustomColumn?)null);
        res.ToolTip = toolTip;
        return res;
    }

    /// <summary>
    /// Добавить новый столби в <see cref="DataTable"/>
    /// </summary>
    /// <param name="tag">Тэг <see cref="string"/> 
    /// <br>Используется для определения имени столбца <see cref="DataTable.Columns.Add"/></br>
    /// </param>
    /// <param name="header">Заголовок <see cref="string"/> </param>
    /// <param name="editors">Тип редактора для представления значений в ячейке</param>
    /// <returns>Созданный столбец типом <see cref="ColumnTableDataViewModel"/> для последующей работы с ним</returns>
    public ColumnTableDataViewModel AddColumn(string tag, string header, BaseEditorProperties? editors)
    {
        var res = AddColumn(tag, header, (TypeCustomColumn?)null);
        res.EditorProperties = editors;
        return res;
    }

    /// <summary>
    /// Добавить новый столби в <see cref="DataTable"/>
    /// </summary>
    /// <param name="tag">Тэг <see cref="string"/> 
    /// <br>Используется для определения имени столбца <see cref="DataTable.Columns.Add"/></br>
    /// </param>
    /// <param name="header">Заголовок <see cref="string"/> </param>
    /// <param name="editors">Свой представление ячеек для таблицы <see cref="DataTemplate"/></param>
    /// <returns>Созданный столбец типом <see cref="ColumnTableDataViewModel"/> для последующей работы с ним</returns>
    public ColumnTableDataViewModel AddColumn(string tag, string header, DataTemplate? editors)
    {
        var res = AddColumn(tag, header, (TypeCustomColumn?)null);
        res.CellTemplate = editors;
        return res;
    }

    /// <summary>
    /// Добавить новый столби в <see cref="DataTable"/>
    /// </summary>
    /// <param name="tag">Тэг <see cref="string"/> 
    /// <br>Используется для определения имени столбца <see cref="DataTable.Columns.Add"/></br>
    /// </param>
    /// <param name="header">Заголовок <see cref="string"/> </param>
    /// <param name="typeCustomColumn"><see cref="TypeCustomColumn"/>, по умолчанию <see cref="TypeCustomColumn.Double"/></param>
    /// <returns>Созданный столбец типом <see cref="ColumnTableDataViewModel"/> для последующей работы с ним</returns>
    public ColumnTableDataViewModel AddColumn(string tag, string header, TypeCustomColumn? typeCustomColumn = null)
    {
        // The tag becomes the ColumnName, which name lookups elsewhere rely on.
        // DataColumnCollection throws on a duplicate name before anything is added to Columns, so
        // the two collections stay in step.
        DataColumn column = DataTable.Columns.Add(tag);
        column.Caption = header;
        // After this default the HasValue test below is always true, and every type except
        // ListObject keeps the default DataColumn type (string).
        if (!typeCustomColumn.HasValue)
            typeCustomColumn = TypeCustomColumn.Double;
        if (typeCustomColumn.HasValue)
        {
            switch (typeCustomColumn.Value)
            {
                case TypeCustomColumn.ListObject:
                    column.DataType = typeof(string);
                    break;
            }
        }
        var res = new ColumnTableDataViewModel(column);
        // Double only marks how values are parsed on import. The DataColumn itself is not retyped
        // to double.
        res.TypeColumn = typeCustomColumn.Value;
        res.ToolTip = header;
        Columns.Add(res);
        return res;
    }

    /// <summary>
    /// Удалить столбец из таблицы
    /// </summary>
    /// <param name="column">Столбец <see cref="ColumnTableDataViewModel"/></param>
    public void RemoveColumn(ColumnTableDataViewModel column)
    {
        // Both collections must be changed together, because the positional loops elsewhere assume
        // Columns[i] matches DataTable.Columns[i].
        Columns.Remove(column);
        DataTable.Columns.Remove(column.DataTableColumn);
    }

    /// <summary>
    /// Команда для иностранного импорта
    /// </summary>
    [RelayCommand]
    private async Task ImportData()
    {
        var fileStream = await FileTools.OpenFileAsync(FileMode.Open, "", GetExtensionsImport());
        if (fileStream == null)
            return;
        // Path.GetExtension returns ".xlsx", and the leading dot is stripped to match the dot-less
        // keys registered in ExtensionsImport. If there is no extension, ext stays empty and only
        // a key of "" would match it.
        string ext = Path.GetExtension(fileStream.Name);
        if (ext.Contains('.'))
            ext = ext.Remove(ext.IndexOf('.'), 1);
        DataTable? data = null;
        bool IsOnlyContains = false;
        bool isContainsExtension = false;
        // The first entry whose key matches wins, which is why the insert position in AddImportXml
        // matters. The "*" entry never equals a real extension, so it is not a wildcard here.
        foreach (var extImp in ExtensionsImport)
        {
            if (extImp.Extension == ext)
            {
                isContainsExtension = true;
                IsOnlyContains = extImp.IsOnlyContains;
                // If an entry sets both delegates, the async result is overwritten by the sync
                // one.
                if (extImp.ImportAsync != null)
                {
                    data = await extImp.ImportAsync(fileStream);
                }
                if (extImp.Import != null)
                {
                    data = extImp.Import(fileStream);
                }
                break;
            }
        }
        // Unknown extensions still go through the import dialog rather than being rejected.
        if (!isContainsExtension)
            data = await SmartImportToDataTable(fileStream);
        // The stream is closed here even if an importer kept a reference to it, so an importer
        // must finish reading before it returns.
        fileStream.Close();
        if (data == null)
            return;
        if (IsOnlyContains)
        {
            if (await SetDataTableOnlyContainsColumns(data) == false)
            {
                BaseMessages.ShowErrorImport();
            }
        }
        else
        {
            if (await SetDataTable(data) == false)
            {
                BaseMessages.ShowErrorImport();
            }
        }
    }

    /// <summary>
    /// Получить допускаемые расширения для импорта и получения данных из них
    /// </summary>
    /// <returns>Допускаемые расширения для импорта и получения данных из них</returns>
    private string[] GetExtensionsImport()
    {
        var list = new List<string>();
        foreach (var ext in ExtensionsImport)
        {
            list.Add(ext.Extension);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Получить допускаемые расширения для экспорта и записи данных в них
    /// </summary>
    /// <returns>Допускаемые расширения для экспорта и записи данных в них</returns>
    private string[] GetExtensionsExport()
    {
        var list = new List<string>();
        foreach (var ext in ExtensionsExport)
        {
            list.Add(ext.Extension);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Добавить расширение и функцию для Экспорта значений в формате Xml
    /// </summary>
    /// <param name="extension">Расширение типом <see cref="string"/></param>
    /// <param name="position">Позиция в очереди, по которому будут учитываться расширения файлов</param>
    public void AddExportXml(string extension, int position = 0)
    {
        ExtensionsExport.Insert(position, new ExtensionExport(extension, ExportDataTable));
    }

    /// <summary>
    /// Добавить расширение и функцию для Импорта значений в формате Xml
    /// </summary>
    /// <param name="extension">Расширение типом <see cref="string"/></param>
    /// <param name="position">Позиция в очереди, по которому будут учитываться расширения файлов</param>
    public void AddImportXml(string extension, int position = 0)
    {
        ExtensionsImport.Insert(position, new ExtensionImport(extension, ImportDataTable, true));
    }

    /// <summary>
    /// Импорт в формате smart таблица
    /// </summary>
    /// <param name="data">Формат значений таблицы или их вида <see cref="string"/></param>
    /// <returns>Таблица типом <see cref="DataTable"/></returns>
    public async Task<DataTable?> SmartImportToDataTable(string data)
    {
        // A null result means the dialog was cancelled, and it is passed on unchanged.
        var res = await SettingsSmartImport.ShowDialog(data, AllowEditableRow, GetColumnsForPreview());
        if (res == null)
            return res;
        // The loop removes rows whose cells are all empty text. i is stepped back after RemoveAt
        // so the row that moves into the freed slot is checked too. A table with no columns counts
        // every row as empty and ends up with no rows.
        for (int i = 0; i < res.Rows.Count; i++)
        {
            bool isEmpty = true;
            for (int j = 0; j < res.Columns.Count; j++)
            {
                if (res.GetTextCell(j, i) != string.Empty)
                {
                    isEmpty = false;
                    break;
                }
            }
            if (isEmpty)
            {
                res.Rows.RemoveAt(i);
                i--;
            }
        }
        return res;
    }

    /// <summary>
    /// Импорт в формате smart таблица
    /// </summary>
    /// <param name="fileStream">Ссылка на файл</param>
    /// <returns>Таблица типом <see cref="DataTable"/></returns>
    public async Task<DataTable?> SmartImportToDataTable(FileStream fileStream)
    {
        var res = await SettingsSmartImport.ShowDialog(fileStream, AllowEditableRow, GetColumnsForPreview());
        if (res == null)
            return res;
        for (int i = 0; i < res.Rows.Count; i++)
        {
            bool isEmpty = true;
            for (int j = 0; j < res.Columns.Count; j++)
            {
                if (res.GetTextCell(j, i) != string.Empty)
                {
                    isEmpty = false;
                    break;
                }
            }
            if (isEmpty)
            {
                res.Rows.RemoveAt(i);
                i--;
            }
        }
        return res;
    }

    /// <summary>
    /// Импорт в формате Xml
    /// </summary>
    /// <param name="fileStream">Ссылка на файл</param>
    /// <returns>Таблица типом <see cref="DataTable"/></returns>
    public DataTable? ImportDataTable(FileStream fileStream)
    {
        DataSet? ds = new DataSet();
        try
        {
            // A read error is shown and returns null; an empty read leaves no tables and returns
            // null too. ds itself is never null here.
            ds.ReadXml(fileStream);
        }
        catch
        {
            BaseMessages.ShowErrorImport();
            return null;
        }
        if (ds == null)
            return null;
        if (ds.Tables.Count == 0)
            return null;
        // Only the first table of the document is used. It stays owned by the DataSet it was read
        // into.
        return ds.Tables[0];
    }

    /// <summary>
    /// Экспорт в формате Xml
    /// </summary>
    /// <param name="fileStream">Ссылка на файл</param>
    /// <returns>Успех и неуспех</returns>
    public bool ExportDataTable(FileStream fileStream)
    {
        // An empty TableName is replaced because DataSet.WriteXml needs a name for the element of
        // each row.
        if (DataTable.TableName == string.Empty)
            DataTable.TableName = "Table";
        // A DataTable can belong to only one DataSet. The one made here stays attached to
        // DataTable, so later calls reuse it.
        if (DataTable.DataSet == null)
        {
            DataSet ds = new DataSet();
            // ClearAll replaces DataTable with a new instance that has no DataSet, so the next
            // export attaches a fresh one.
            ds.Tables.Add(DataTable);
        }
        try
        {
            DataTable.DataSet?.WriteXml(fileStream);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Получить предварительные столбцы таблицы для <see cref="SmartImport"/>
    /// </summary>
    /// <returns>Массив типом <see cref="ColumnPreview"/></returns>
    private ColumnPreview[] GetColumnsForPreview()
    {
        List<ColumnPreview> list = new List<ColumnPreview>();
        for (int i = 0; i < Columns.Count; i++)
        {
            if (Columns[i].IsVisible)
            {
                // Only visible columns are offered in the preview. For columns that cannot be
                // edited, their current values go along so the dialog can show them fixed.
                ColumnPreview c = new ColumnPreview(Columns[i].DataTableColumn, Columns[i].Header);
                if (!Columns[i].AllowEditing)
                {
                    c.AllowEditing = false;
                    for (int j = 0; j < Rows.Count; j++)
                    {
                        // GetValueCell is called with i, the position in Columns, which also
                        // indexes DataTable.Columns because the two are kept in step.
                        c.Data.Add(GetValueCell(i, j));
                    }
                }
                list.Add(c);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Команда для иностранного экспорта
    /// </summary>
    [RelayCommand]
    private async Task ExportData()
    {
        var fileName = await FileTools.ShowSaveDialogWindow("", GetExtensionsExport());
        if (fileName == null)
            return;
        var fileSaveStream = FileTools.OpenFileStream(fileName, FileMode.Create);
        if (fileSaveStream == null)
            return;
        string ext = Path.GetExtension(fileName);
        if (ext.Contains('.'))
            ext = ext.Remove(ext.IndexOf('.'), 1);
        foreach (var extExp in ExtensionsExport)
        {
            if (extExp.Extension == ext)
            {
                // A failed export is shown, not passed over.
                if (extExp.ExportAsync != null && !await extExp.ExportAsync(fileSaveStream))
                {
                    BaseMessages.ShowErrorExport();
                }
                if (extExp.Export != null && !extExp.Export(fileSaveStream))
                {
                    BaseMessages.ShowErrorExport();
                }
                break;
            }
        }
        fileSaveStream.Close();
    }

    /// <summary>
    /// Команда для отчистки значений в таблице
    /// </summary>
    [RelayCommand]
    private void ClearData()
    {
        Clear();
    }

    /// <summary>
    /// Экспорт в формат Excel файла
    /// </summary>
    /// <param name="fileSaveStream">Ссылка на файл</param>
    /// <returns>Успешно ли экспортированы значения</returns>
    public bool ExportExcel(FileStream fileSaveStream)
    {
        try
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            // Excel limits sheet names to 31 characters. The header is cut to its first 30, so a
            // 45-character header keeps characters 0 to 29.
            var sheet = workbook.CreateSheet(Header.Length > 30 ? Header.Remove(30, Header.Length - 30) : Header);
            SetDataToSheet(sheet);
            workbook.Write(fileSaveStream);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
	/// Загрузка из XML файла
	/// </summary>
	/// <param name="fileStream">Ссылка на файл</param>
	/// <returns>Успешно ли загружены значения</returns>
    public bool LoadXmlData(FileStream fileStream)
    {
        DataSet ds;
        if (DataTable.DataSet == null)
        {
            ds = new DataSet();
            ds.Tables.Add(DataTable);
        }
        else
            ds = DataTable.DataSet;
        try
        {
            // ReadXml merges into the existing table, so rows are appended and existing ones are
            // not cleared. Any read error becomes a false result.
            ds.ReadXml(fileStream);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
	/// Экспорт в формат XML файла
	/// </summary>
	/// <param name="fileSaveStream">Ссылка на файл</param>
	/// <returns>Успешно ли экспортированы значения</returns>
    public bool SaveXmlData(FileStream fileSaveStream)
    {
        DataSet ds;
        if (DataTable.DataSet == null)
        {
            ds = new DataSet();
            ds.Tables.Add(DataTable);
        }
        else
            ds = DataTable.DataSet;
        ds.WriteXml(fileSaveStream);
        return true;
    }

    /// <summary>
    /// Установить значения таблицы в лист книги формата объекта <see cref="ISheet"/>
    /// </summary>
    /// <param name="sheet">Лист книги типом <see cref="ISheet"/></param>
    public void SetDataToSheet(ISheet sheet)
    {
        for (int i = 0; i < DataTable.Columns.Count; i++)
        {
            // Row 0 of the sheet holds the captions, so data row j goes to sheet row j + 1. NPOI
            // argument order here is column then row.
            sheet.SetTextCell(i, 0, DataTable.Columns[i].Caption);
            for (int j = 0; j < DataTable.Rows.Count; j++)
            {
                // A DBNull cell is not null, so the ?? fallback applies only to a true null.
                sheet.SetTextCell(i, j + 1, DataTable.Rows[j].ItemArray[i] ?? "");
            }
        }
    }

    private ObservableCollection<ExtensionImport> extensionsImport;
    private ObservableCollection<ExtensionExport> extensionsExport;


    /// <summary>
    /// Получить значение в ячей таблицы для формата типа double
    /// </summary>
    /// <param name="column">Столбец типом <see cref="ColumnTableDataViewModel"/></param>
    /// <param name="indexRow">Позиция элемента </param>
    /// <param name="value">Значение в формате типа double <see cref="double"/></param>
    /// <returns>Успешно ли оно получено</returns>
    public bool GetValueCellDouble(ColumnTableDataViewModel column, int indexRow, out double value)
    {
        value = 0;
        double? v = GetValueCellDouble(column, indexRow);
        if (!v.HasValue)
            return false;
        value = v.Value;
        return true;
    }

    /// <summary>
    /// Получить значение в ячей таблицы для формата типа double
    /// </summary>
    /// <param name="indexColumn">Индекс столбца в таблице</param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <param name="value">Значение в формате типа double <see cref="double"/></param>
    /// <returns>Успешно ли оно получено</returns>
    public bool GetValueCellDouble(int indexColumn, int indexRow, out double value)
    {
        value = 0;
        double? v = GetValueCellDouble(indexColumn, indexRow);
        if (!v.HasValue)
            return false;
        value = v.Value;
        return true;
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="indexColumn">Позиция столбца</param>
    /// <param name="indexRow">Позиция элемента</param>
    /// <returns>Значение в формате double <see cref="double?"/></returns>
    public double? GetValueCellDouble(int indexColumn, int indexRow)
    {
        try
        {
            // Any failure, including an index out of range, is returned as null, the same result
            // as a value that does not parse.
            return DataTable.Rows[indexRow].ItemArray[indexColumn].ValueToDouble(out double value) ? value: null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="indexColumn">Позиция столбца</param>
    /// <param name="indexRow">Позиция элемента</param>
    /// <returns>Значение Object из таблицы</returns>
    public object GetValueCell(int indexColumn, int indexRow)
    {
        // Throws when either index is out of range. The callers that take a name or a column check
        // only the column.
        return DataTable.Rows[indexRow].ItemArray[indexColumn];
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="columnName">Название столбца</param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <returns>Значение Object из таблицы</returns>
    public object? GetValueCell(string columnName, int indexRow)
    {
        if (!DataTable.Columns.Contains(columnName))
            return null;
        int indexColumn = DataTable.Columns.IndexOf(columnName);
        // IndexOf cannot be negative after Contains has passed. This check only guards against a
        // change between the two calls.
        if (indexColumn < 0)
            return null;
        return GetValueCell(indexColumn, indexRow);
    }

    /// <summary>
    /// Установить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="columnIndex">Индекс столбца</param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <param name="value">Значением, которое будет устанавливаться в таблицу</param>
    public void SetValueCell(int columnIndex, int indexRow, object value)
    {
        // Only the upper bound is checked. A negative index throws in the Columns indexer.
        if (columnIndex >= Columns.Count)
            return;
        var column = Columns[columnIndex];
        SetValueCell(column, indexRow, value);
    }

    /// <summary>
    /// Установить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="columnName">Название столбца</param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <param name="value">Значением, которое будет устанавливаться в таблицу</param>
    public void SetValueCell(string columnName, int indexRow, object value)
    {
        if (!DataTable.Columns.Contains(columnName))
            return;
        int indexColumn = DataTable.Columns.IndexOf(columnName);
        SetValueCell(indexColumn, indexRow, value);
    }

    /// <summary>
    /// Установить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="column">Столбец типом <see cref="ColumnTableDataViewModel"/></param>
    /// <param name="value">Значением, которое будет устанавливаться в таблицу</param>
    public void SetValueCell(ColumnTableDataViewModel column, object value)
    {
        // -1 stands for the last row, which may be the blank entry row added when AllowEditableRow
        // is on.
        SetValueCell(column, -1, value);
    }

    /// <summary>
    /// Установить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="column">Столбец типом <see cref="ColumnTableDataViewModel"/></param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <param name="value">Значением, которое будет устанавливаться в таблицу</param>
    public void SetValueCell(ColumnTableDataViewModel column, int indexRow, object value)
    {
        if (indexRow == -1)
            indexRow = Rows.Count - 1;
        if (!DataTable.Columns.Contains(column.DataTableColumn.ColumnName))
            return;
        int indexColumn = DataTable.Columns.IndexOf(column.DataTableColumn.ColumnName);
        if (indexColumn < 0)
            return;
        // Out-of-range rows are ignored without any notice, including -1 on an empty table.
        if (indexRow < 0 || indexRow >= Rows.Count)
            return;
        if (DataTable.Columns[indexColumn].ReadOnly)
        {
            // The read-only flag is lifted only for this write. If SetField throws, for example on
            // a value of the wrong type, the column stays writable.
            DataTable.Columns[indexColumn].ReadOnly = false;
            DataTable.Rows[indexRow].SetField(indexColumn, value);
            DataTable.Columns[indexColumn].ReadOnly = true;
            return;
        }
        DataTable.Rows[indexRow].SetField(indexColumn, value);
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="column">Столбец типом <see cref="ColumnTableDataViewModel"/></param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <returns>Значение Object из таблицы</returns>
    public object? GetValueCell(ColumnTableDataViewModel column, int indexRow)
    {
        if (!DataTable.Columns.Contains(column.DataTableColumn.ColumnName))
            return null;
        int indexColumn = DataTable.Columns.IndexOf(column.DataTableColumn.ColumnName);
        if (indexColumn < 0)
            return null;
        return GetValueCell(indexColumn, indexRow);
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="column">Столбец типом <see cref="ColumnTableDataViewModel"/></param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <returns>Значение в формате double <see cref="double?"/></returns>
    public double? GetValueCellDouble(ColumnTableDataViewModel column, int indexRow)
    {
        if (!DataTable.Columns.Contains(column.DataTableColumn.ColumnName))
            return null;
        int indexColumn = DataTable.Columns.IndexOf(column.DataTableColumn.ColumnName);
        if (indexColumn < 0)
            return null;
        return GetValueCellDouble(indexColumn, indexRow);
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="column">Столбец типом <see cref="DataColumn"/></param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <returns>Значение в формате double <see cref="double?"/></returns>
    public double? GetValueCellDouble(DataColumn column, int indexRow)
    {
        if (!DataTable.Columns.Contains(column.ColumnName))
            return null;
        int indexColumn = DataTable.Columns.IndexOf(column.ColumnName);
        if (indexColumn < 0)
            return null;
        return GetValueCellDouble(indexColumn, indexRow);
    }

    /// <summary>
    /// Получить значение каждой индивидуальной ячейки в таблице
    /// </summary>
    /// <param name="columnName">Название столбца в таблице</param>
    /// <param name="indexRow">Позиция элемента в таблице</param>
    /// <returns>Значение в формате double <see cref="double?"/></returns>
    public double? GetValueCellDouble(string columnName, int indexRow)
    {
        if (!DataTable.Columns.Contains(columnName))
            return null;
        int indexColumn = DataTable.Columns.IndexOf(columnName);
        if (indexColumn < 0)
            return null;
        return GetValueCellDouble(indexColumn, indexRow);
    }

    /// <summary>
    /// Расширения для иностранного импорта значений
    /// </summary>
    public ObservableCollection<ExtensionImport> ExtensionsImport
    {
        get => extensionsImport;
        // MemberNotNull on the setter lets the constructor assign through the property and still
        // satisfy the nullable analysis for the backing field.
        [MemberNotNull(nameof(extensionsImport))]
        set => SetProperty(ref extensionsImport, value);
    }

    /// <summary>
    /// Расширения для иностранного экспорта значений
    /// </summary>
    public ObservableCollection<ExtensionExport> ExtensionsExport
    {
        get => extensionsExport;
        [MemberNotNull(nameof(extensionsExport))]
        set => SetProperty(ref extensionsExport, value);
    }

    /// <summary>
    /// Обновить расширения для экспорта и импорта данных в таблице
    /// </summary>
    public void ResetExtensions()
    {
        // Assigning new collections drops every entry added through AddImportXml or AddExportXml,
        // so those must be registered again after a reset.
        ExtensionsImport = new ObservableCollection<ExtensionImport>
        {
            new ExtensionImport("xlsx", SmartImportToDataTable),
            new ExtensionImport("docx", SmartImportToDataTable),
            new ExtensionImport("txt", SmartImportToDataTable),
            new ExtensionImport("xml", SmartImportToDataTable),
            new ExtensionImport("*", SmartImportToDataTable)
        };
        // Only Excel export is registered by default. XML export exists only after AddExportXml is
        // called.
        ExtensionsExport = new ObservableCollection<ExtensionExport>
        {
            new ExtensionExport("xlsx", ExportExcel)
        };
    }
}
