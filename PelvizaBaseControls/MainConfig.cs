using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PelvizaBaseControls;

/// <summary>
/// The program's settings: named sections of key/value pairs kept in one file
/// (config.xml under <see cref="ConfigsDirectory"/>). A new MainConfig reads the
/// values saved before; every <see cref="SectionMainConfig.SetValue"/> saves the file at once.
/// </summary>
public class MainConfig
{
    private const string FileName = "config.xml";

    /// <summary>
    /// Folder of the settings files. Defaults to the user's application-data folder, in a
    /// subfolder named after the program.
    /// </summary>
    public static string ConfigsDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        Assembly.GetEntryAssembly()?.GetName().Name ?? "PelvizaBaseControls");

    private readonly string path;
    internal object Sync { get; } = new();
    private readonly Dictionary<string, SectionMainConfig> sections = new();

    public MainConfig()
    {
        path = Path.Combine(ConfigsDirectory, FileName);
        try
        {
            if (!File.Exists(path))
                return;
            foreach (XElement sectionElement in XDocument.Load(path).Root!.Elements("section"))
            {
                SectionMainConfig section = AddSection((string?)sectionElement.Attribute("name") ?? "");
                foreach (XElement value in sectionElement.Elements("value"))
                    section.Values[(string?)value.Attribute("key") ?? ""] = value.Value;
            }
        }
        catch (Exception)
        {
            // A damaged file starts the settings afresh; it is rewritten on the next change.
            sections.Clear();
        }
    }

    /// <summary>
    /// Returns the section of that name, adding an empty one when there is none yet.
    /// </summary>
    public SectionMainConfig AddSection(string name)
    {
        lock (Sync)
        {
            if (!sections.TryGetValue(name, out SectionMainConfig? section))
            {
                section = new SectionMainConfig(this);
                sections[name] = section;
            }
            return section;
        }
    }

    internal void Save()
    {
        lock (Sync)
        {
            XElement root = new("config", sections.Select(s => new XElement("section",
                new XAttribute("name", s.Key),
                s.Value.Values.Select(v => new XElement("value", new XAttribute("key", v.Key), v.Value)))));
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            new XDocument(root).Save(path);
        }
    }
}

/// <summary>
/// One named section of <see cref="MainConfig"/>.
/// </summary>
public class SectionMainConfig
{
    private readonly MainConfig owner;

    internal Dictionary<string, string> Values { get; } = new();

    internal SectionMainConfig(MainConfig owner) => this.owner = owner;

    /// <summary>
    /// The stored value, or null when the key was never set.
    /// </summary>
    public string? GetValue(string key)
    {
        lock (owner.Sync)
            return Values.TryGetValue(key, out string? value) ? value : null;
    }

    /// <summary>
    /// Stores the value (null is stored as empty text) and saves the file.
    /// </summary>
    public void SetValue(string key, string? value)
    {
        lock (owner.Sync)
            Values[key] = value ?? "";
        owner.Save();
    }
}
