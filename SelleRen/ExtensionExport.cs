/*
 * Pairs a file extension with a routine that writes into an opened FileStream and reports success.
 * The constructor used decides whether Export or ExportAsync is set; the other stays null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
namespace SelleRen;
public class ExtensionExport
{
    public Func<FileStream, bool> Export { get; private set; }=null;
    public Func<FileStream, Task<bool>> ExportAsync { get; private set; }=null;
    
    public string Extension { get; private set; } = "";

    public ExtensionExport(string extension, Func<FileStream, Task<bool>> exportAsync)
    {
        Extension = extension;
        ExportAsync=exportAsync;
    }

    public ExtensionExport(string extension,  Func<FileStream, bool> export)
    {
        Extension = extension;
        Export = export;
    }
}
