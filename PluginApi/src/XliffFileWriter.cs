/*
 * Writes an XLIFF 1.2 translation file for a plugin by streaming XML elements straight to disk.
 * The constructor opens the root element, and Dispose closes it and the file. In between, callers
 * must nest calls in matched pairs: WriteStartSection/WriteEndSection opens and closes a "file"
 * and "body" pair, and groups go inside that pair. WriteGroupNames and WriteResourceStrings each
 * emit one complete group of "trans-unit" entries through WriteString.
 */
namespace Zalbevan;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;

public sealed class XliffFileWriter : IDisposable
{
    private readonly FileStream _fileStream;
    private readonly XmlWriter _xmlWriter;

    public String PluginName { get; }

    public XliffFileWriter(String pluginName, String xliffFilePath)
    {
        this.PluginName = pluginName;

        // FileMode.Create truncates any existing file at this path, and FileShare.None locks it
        // against other readers until Dispose.
        this._fileStream = new FileStream(xliffFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        this._xmlWriter = XmlWriter.Create(this._fileStream, new XmlWriterSettings { Indent = true, CloseOutput = true });

        this._xmlWriter.WriteStartDocument();
        this._xmlWriter.WriteStartElement("xliff");
        this._xmlWriter.WriteAttributeString("version", "1.2");
    }

    public void Dispose()
    {
        // Closes the root "xliff" element opened in the constructor, so any section or group left
        // open would be closed out of order here.
        this._xmlWriter.WriteEndElement();
        this._xmlWriter.WriteEndDocument();
        this._xmlWriter.Flush();
        this._fileStream.Flush();
        // CloseOutput is set, so closing the XmlWriter also closes the underlying stream.
        this._xmlWriter.Close();
        this._fileStream.Close();
    }

    public void WriteStartSection(String sectionName)
    {
        this._xmlWriter.WriteStartElement("file");
        this._xmlWriter.WriteAttributeString("tool-id", sectionName);
        this._xmlWriter.WriteAttributeString("source-language", "en");
        // "original" is required by XLIFF 1.2 and is left empty here.
        this._xmlWriter.WriteAttributeString("original", "");
        this._xmlWriter.WriteAttributeString("datatype", "x-restext");

        this._xmlWriter.WriteStartElement("body");
    }

    public void WriteEndSection()
    {
        // Two ends pair with the "body" and "file" elements opened by WriteStartSection.
        this._xmlWriter.WriteEndElement();
        this._xmlWriter.WriteEndElement();
    }

    public void WriteStartGroup(String groupName)
    {
        this._xmlWriter.WriteStartElement("group");
        this._xmlWriter.WriteAttributeString("resname", groupName);
    }

    public void WriteEndGroup() => this._xmlWriter.WriteEndElement();

    public void WriteString(String id, String text, String note)
    {
        // Null or empty text produces no entry at all, so no unit exists for that id.
        if (String.IsNullOrEmpty(text))
        {
            return;
        }

        this._xmlWriter.WriteStartElement("trans-unit");
        this._xmlWriter.WriteAttributeString("id", id);
        this._xmlWriter.WriteAttributeString("datatype", "plaintext");

        this._xmlWriter.WriteElementString("source", text);
        // Target starts as a copy of the source text.
        this._xmlWriter.WriteElementString("target", text);
        if (!String.IsNullOrEmpty(note))
        {
            this._xmlWriter.WriteElementString("note", note);
        }

        this._xmlWriter.WriteEndElement();
    }

    public void WriteGroupNames(List<String> groupNames)
    {
        this.WriteStartGroup("adjustment");
        foreach (var groupName in groupNames)
        {
            if (!String.IsNullOrEmpty(groupName))
            {
                // Ids come from a hash of the name, not the name itself, so the same name always
                // yields the same id within one run.
                this.WriteString(ActionString.ToString(this.PluginName, "group", CreateStringHash(groupName)), groupName, null);
            }
        }
        this.WriteEndGroup();
    }

    public void WriteResourceStrings(Assembly assembly, String entityName)
    {
        this.WriteStartGroup("default");

        // If the resource file is not found, an empty "default" group is still written.
        var resourceFile = assembly.FindFile("Resources.resources");
        if (!String.IsNullOrEmpty(resourceFile))
        {
            Tracer.Trace($"'{entityName}', '{assembly.FullName}', '{resourceFile}'");
            var stream = assembly.GetStream(resourceFile);

            // Rewinds the stream so the reader starts at the first byte.
            stream.Seek(0, SeekOrigin.Begin);

            using var reader = new ResourceReader(stream);

            var dictionaryEnumerator = reader.GetEnumerator();
            dictionaryEnumerator.Reset();

            while (dictionaryEnumerator.MoveNext())
            {
                // Entries whose key or value is not a string are skipped silently.
                if (dictionaryEnumerator.Key is not String key)
                {
                    continue;
                }

                if (dictionaryEnumerator.Value is not String value)
                {
                    continue;
                }

                this.WriteString(ActionString.ToString(entityName, "default", key), value, null);
            }
        }

        this.WriteEndGroup();
    }

    public static String CreateXliffFilePath(String directoryExtension, String fileName, PluginImageSize pluginImageSize = PluginImageSize.None)
    {
        var folderPath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "..\\" + directoryExtension);
        IoHelpers.EnsureDirectoryExists(folderPath);
        // The suffix is added only when a size is given, so "Foo" with a size becomes "Foo-<folder
        // name>.xlf", and without one it becomes "Foo.xlf".
        var referenceSuffix = pluginImageSize != PluginImageSize.None ? "-" + pluginImageSize.GetFolderName() : "";
        return Path.Combine(folderPath, fileName + referenceSuffix + ".xlf");
    }

    /// <summary>
    /// Joins three hex parts with no separator: the text length, a Knuth hash, and
    /// String.GetHashCode. For example, "abc" starts with "3".
    /// </summary>
    public static String CreateStringHash(String text) => $"{text.Length:x}{StringExtensions.GetKnuthHash(text):x}{text.GetHashCode():x}";
}
