/*
 * Pairs a file extension with a routine that reads an opened FileStream into a DataTable. Which
 * constructor is used decides whether Import or ImportAsync is set; the other stays null.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
namespace SelleRen;

public class ExtensionImport
{
    public Func<FileStream, Task<DataTable>> ImportAsync { get; private set; } = null;
    public Func<FileStream, DataTable> Import { get; private set; } = null;

    public string Extension { get; private set; } = "";
    /// <summary>
    /// Taken from the constructor argument; it stays false unless the caller passes true.
    /// </summary>
    public bool IsOnlyContains { get; private set; } = false;

    public ExtensionImport(string extension, Func<FileStream, Task<DataTable>> importAsync,bool isOnlyContains=false)
    {
        Extension = extension;
        ImportAsync = importAsync;
        IsOnlyContains=isOnlyContains;
    }

    public ExtensionImport(string extension, Func<FileStream, DataTable> import, bool isOnlyContains = false)
    {
        Extension = extension;
        Import = import;
        IsOnlyContains = isOnlyContains;
    }
}
