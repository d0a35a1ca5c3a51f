/*
 * Builds a text index of a folder tree in one of four formats. Walk reads the tree into
 * IndexedFolder nodes, filtered by depth limit, hidden state and FoldersOnly, with each group
 * sorted case-insensitively by name. Index then hands the root to the writer chosen by Output.
 * Walk and the writers read the same IndexerSettings, so FoldersOnly, for instance, both stops
 * files being read and drops the file count from the HTML. Folder sizes and counts are not stored;
 * they are summed from the subtree whenever they are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// Index picks the writer by this value, and any value outside these four falls through to HTML.
/// </summary>
public enum IndexerOutput
{
    Html,
    Txt,
    Xml,
    Json
}

/// <summary>The directory indexer's settings, kept by the host between runs.</summary>
public class IndexerSettings
{
    public string? FolderPath { get; set; }
    public IndexerOutput Output { get; set; } = IndexerOutput.Html;

    /// <summary>How many folder levels below the root are expanded; 0 expands all.</summary>
    public int MaxDepthLevel { get; set; }
    public bool SkipHiddenFolders { get; set; } = true;
    public bool SkipHiddenFiles { get; set; } = true;
    public bool FoldersOnly { get; set; }
    public bool ShowSizeInfo { get; set; } = true;
    public bool AddFooter { get; set; } = true;
    /// <summary>
    /// Only the text writer uses this; it is repeated once per level, so "|___" at level 2 gives
    /// "|___|___".
    /// </summary>
    public string IndentationText { get; set; } = "|___";
    public bool AddEmptyLineAfterFolders { get; set; }
    public bool DisplayPath { get; set; }
    /// <summary>
    /// Read only when DisplayPath is on, and only by the HTML writer.
    /// </summary>
    public bool DisplayPathLimited { get; set; }
    public bool UseCustomCSSFile { get; set; }
    public string? CustomCSSFilePath { get; set; }
    /// <summary>
    /// XML only: when set, Name and Size are attributes of Folder and File elements; when not, they
    /// are child elements.
    /// </summary>
    public bool UseAttribute { get; set; } = true;
    /// <summary>
    /// JSON only; it chooses between the two shapes described on ToJson.
    /// </summary>
    public bool CreateParseableJson { get; set; } = true;
}

/// <summary>A folder of the index with what the walk kept of it.</summary>
public sealed class IndexedFolder
{
    public required string Name { get; init; }
    public required string FullPath { get; init; }
    public List<IndexedFolder> Folders { get; } = [];
    public List<(string Name, long Size)> Files { get; } = [];
    /// <summary>
    /// Summed over the whole subtree on every read, so a folder cut off by the depth limit, having
    /// no files or folders kept, reports 0 bytes and 0 files.
    /// </summary>
    public long Size => Files.Sum(file => file.Size) + Folders.Sum(folder => folder.Size);
    public int FileCount => Files.Count + Folders.Sum(folder => folder.FileCount);
    /// <summary>
    /// Counts descendants and not the folder itself; for example, a folder with two subfolders, one
    /// of which has one subfolder, gives 3.
    /// </summary>
    public int FolderCount => Folders.Count + Folders.Sum(folder => folder.FolderCount);
}

/// <summary>Walks a folder tree and writes it as an HTML, text, XML or JSON index.</summary>
public static class DirectoryIndexer
{
    // A picked folder's path can end in a separator, which would make the root its own parent.
    public static IndexedFolder Walk(string folderPath, IndexerSettings settings) => Walk(new DirectoryInfo(Path.TrimEndingDirectorySeparator(folderPath)), settings, 0);

    /// <summary>
    /// The root is depth 0, and a node at the limit is returned with no subfolders and no files;
    /// with MaxDepthLevel 1 the root's files and subfolders are listed, but each subfolder is
    /// empty.
    /// </summary>
    private static IndexedFolder Walk(DirectoryInfo directory, IndexerSettings settings, int depth)
    {
        IndexedFolder folder = new() { Name = directory.Name, FullPath = directory.FullName };
        if (settings.MaxDepthLevel > 0 && depth >= settings.MaxDepthLevel)
        {
            return folder;
        }

        // Subfolders are added before files, and each group is sorted by name ignoring case, so
        // the output order does not follow the file system's enumeration order; a skipped hidden
        // folder drops its whole subtree.
        foreach (DirectoryInfo child in directory.EnumerateDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
        {
            if (!(settings.SkipHiddenFolders && IsHidden(child)))
            {
                folder.Folders.Add(Walk(child, settings, depth + 1));
            }
        }

        if (!settings.FoldersOnly)
        {
            // With FoldersOnly, files are never enumerated, so every size and file count in the
            // tree is 0.
            foreach (FileInfo file in directory.EnumerateFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                if (!(settings.SkipHiddenFiles && IsHidden(file)))
                {
                    folder.Files.Add((file.Name, file.Length));
                }
            }
        }

        return folder;
    }

    /// <summary>
    /// A name starting with a dot counts as hidden even when the Hidden attribute is not set.
    /// </summary>
    private static bool IsHidden(FileSystemInfo info) => info.Name.StartsWith('.') || info.Attributes.HasFlag(FileAttributes.Hidden);

    public static string Index(string folderPath, IndexerSettings settings)
    {
        IndexedFolder root = Walk(folderPath, settings);
        return settings.Output switch
        {
            IndexerOutput.Txt => ToText(root, settings),
            IndexerOutput.Xml => ToXml(root, settings),
            IndexerOutput.Json => ToJson(root, settings),
            _ => ToHtml(root, settings)
        };
    }

    public static string FormatSize(long bytes) => ImageConverterViewModel.FormatSize(bytes);

    private static string Footer => "VelveVik " + VelveVikResources.Version;

    private static string ToText(IndexedFolder root, IndexerSettings settings)
    {
        StringBuilder text = new();
        void Write(IndexedFolder folder, int level)
        {
            // Folders are indented once per level, with the root at level 0 unindented.
            string indent = string.Concat(Enumerable.Repeat(settings.IndentationText, level));
            text.AppendLine(indent + folder.Name + (settings.ShowSizeInfo ? $" ({FormatSize(folder.Size)})" : ""));
            foreach (IndexedFolder child in folder.Folders)
            {
                Write(child, level + 1);
            }

            foreach ((string name, long size) in folder.Files)
            {
                // Files get one more indentation step than the folder that holds them, and are
                // listed after all of its subfolders.
                text.AppendLine(indent + settings.IndentationText + name + (settings.ShowSizeInfo ? $" ({FormatSize(size)})" : ""));
            }

            // The blank line comes after a folder's whole block, including its subfolders and
            // files, so the root's block also ends with one.
            if (settings.AddEmptyLineAfterFolders)
            {
                text.AppendLine();
            }
        }

        Write(root, 0);
        if (settings.AddFooter)
        {
            text.AppendLine().AppendLine(string.Format(Strings.IndexerText_Generated_by, Footer));
        }

        return text.ToString();
    }

    private const string DefaultCss = "body{font-family:sans-serif;margin:20px;color:#222}h1{font-size:20px}ul{list-style:none;padding-left:20px}" +
        "li.folder>span{font-weight:bold}span.size{color:#888;margin-left:8px}span.count{color:#888;margin-left:8px;font-size:smaller}footer{margin-top:20px;color:#888}";

    private static string ToHtml(IndexedFolder root, IndexerSettings settings)
    {
        // The built-in stylesheet is used unless the option is on and the file exists; File.Exists
        // returns false for a null path. Custom CSS is inserted without encoding.
        string css = settings.UseCustomCSSFile && File.Exists(settings.CustomCSSFilePath) ? File.ReadAllText(settings.CustomCSSFilePath!) : DefaultCss;
        // Becomes "" when the root has no parent directory.
        string rootParent = Path.GetDirectoryName(root.FullPath) ?? "";
        // With DisplayPathLimited, paths are relative to the root's parent, so for root C:\a\b the
        // root shows "b" and C:\a\b\c shows "b\c".
        string Display(IndexedFolder folder) => !settings.DisplayPath ? folder.Name
            : settings.DisplayPathLimited ? Path.GetRelativePath(rootParent, folder.FullPath) : folder.FullPath;
        // Only a count of exactly 1 uses the singular string; 0 and larger counts go through the
        // format string with the number.
        string Count(int count, string one, string many) => count == 1 ? one : string.Format(many, count);

        StringBuilder html = new();
        // The title uses the root's plain name, while the heading follows the DisplayPath options;
        // both, like every name, are HTML-encoded.
        html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>")
            .Append(WebUtility.HtmlEncode(string.Format(Strings.IndexerHtml_Index_for, root.Name)))
            .Append("</title>\n<style>").Append(css).Append("</style>\n</head>\n<body>\n<h1>")
            .Append(WebUtility.HtmlEncode(string.Format(Strings.IndexerHtml_Index_for, Display(root)))).Append("</h1>\n<ul>\n");
        void Write(IndexedFolder folder)
        {
            html.Append("<li class=\"folder\"><span>").Append(WebUtility.HtmlEncode(Display(folder))).Append("</span>");
            if (settings.ShowSizeInfo)
            {
                html.Append("<span class=\"size\">").Append(FormatSize(folder.Size)).Append("</span>");
            }

            // These counts cover the whole subtree, not just the direct children.
            html.Append("<span class=\"count\">").Append(Count(folder.FolderCount, Strings.IndexerHtml_One_folder, Strings.IndexerHtml_Folder_count));
            if (!settings.FoldersOnly)
            {
                html.Append(", ").Append(Count(folder.FileCount, Strings.IndexerHtml_One_file, Strings.IndexerHtml_File_count));
            }

            // Every folder gets a nested list, even an empty one, and the list is closed together
            // with the folder's item.
            html.Append("</span>\n<ul>\n");
            foreach (IndexedFolder child in folder.Folders)
            {
                Write(child);
            }

            foreach ((string name, long size) in folder.Files)
            {
                html.Append("<li class=\"file\">").Append(WebUtility.HtmlEncode(name));
                if (settings.ShowSizeInfo)
                {
                    html.Append("<span class=\"size\">").Append(FormatSize(size)).Append("</span>");
                }

                html.Append("</li>\n");
            }

            html.Append("</ul>\n</li>\n");
        }

        Write(root);
        // Closes the outer list that the header opens around the root item.
        html.Append("</ul>\n");
        if (settings.AddFooter)
        {
            // The timestamp is the time of writing, in the current culture's full date and time
            // pattern.
            html.Append("<footer>").Append(WebUtility.HtmlEncode(string.Format(Strings.IndexerHtml_Generated_by_on, Footer,
                DateTime.Now.ToString("f", CultureInfo.CurrentCulture)))).Append("</footer>\n");
        }

        return html.Append("</body>\n</html>\n").ToString();
    }

    private static string ToXml(IndexedFolder root, IndexerSettings settings)
    {
        // Written as UTF-8 bytes, so the declaration names the encoding the saved and uploaded file has.
        using MemoryStream xml = new();
        // UTF8Encoding(false) writes no byte order mark, so the decoded string does not start with
        // U+FEFF. The using block ends before ToArray, and disposing the writer flushes it into
        // the stream.
        using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = false, Encoding = new UTF8Encoding(false) }))
        {
            void Value(string name, string value)
            {
                if (settings.UseAttribute)
                {
                    writer.WriteAttributeString(name, value);
                }
                else
                {
                    writer.WriteElementString(name, value);
                }
            }

            void Write(IndexedFolder folder)
            {
                writer.WriteStartElement("Folder");
                // In attribute mode, Name and Size must come before any child element, because
                // XmlWriter throws when an attribute follows element content; that is why child
                // folders are written after them.
                Value("Name", folder.Name);
                if (settings.ShowSizeInfo)
                {
                    // Sizes here are raw byte counts in invariant culture, unlike the formatted
                    // sizes in text and HTML.
                    Value("Size", folder.Size.ToString(CultureInfo.InvariantCulture));
                }

                folder.Folders.ForEach(Write);
                foreach ((string name, long size) in folder.Files)
                {
                    writer.WriteStartElement("File");
                    Value("Name", name);
                    if (settings.ShowSizeInfo)
                    {
                        Value("Size", size.ToString(CultureInfo.InvariantCulture));
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            Write(root);
        }

        return Encoding.UTF8.GetString(xml.ToArray());
    }

    /// <summary>
    /// Parseable JSON has one shape for every node (name, size, folders, files); the plain form nests
    /// each folder under its name with its files as a list, easier to read than to process.
    /// </summary>
    private static string ToJson(IndexedFolder root, IndexerSettings settings)
    {
        using MemoryStream stream = new();
        // The writer is disposed at the end of this block, which flushes it before the stream is
        // read.
        using (Utf8JsonWriter writer = new(stream, new JsonWriterOptions { Indented = true }))
        {
            void Parseable(IndexedFolder folder)
            {
                writer.WriteStartObject();
                writer.WriteString("name", folder.Name);
                if (settings.ShowSizeInfo)
                {
                    writer.WriteNumber("size", folder.Size);
                }

                writer.WriteStartArray("folders");
                folder.Folders.ForEach(Parseable);
                writer.WriteEndArray();
                writer.WriteStartArray("files");
                foreach ((string name, long size) in folder.Files)
                {
                    writer.WriteStartObject();
                    writer.WriteString("name", name);
                    if (settings.ShowSizeInfo)
                    {
                        writer.WriteNumber("size", size);
                    }

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            void Plain(IndexedFolder folder)
            {
                // Each folder becomes a property named after the folder. Folder sizes are not
                // written in this form, and file sizes appear only inside the file strings.
                writer.WriteStartObject(folder.Name);
                folder.Folders.ForEach(Plain);
                // The files array is left out when a folder has no files kept.
                if (folder.Files.Count > 0)
                {
                    writer.WriteStartArray("files");
                    folder.Files.ForEach(file => writer.WriteStringValue(settings.ShowSizeInfo ? $"{file.Name} ({FormatSize(file.Size)})" : file.Name));
                    writer.WriteEndArray();
                }

                writer.WriteEndObject();
            }

            if (settings.CreateParseableJson)
            {
                Parseable(root);
            }
            else
            {
                // Plain writes a named property, which needs an enclosing object, so the root is
                // wrapped in an unnamed one.
                writer.WriteStartObject();
                Plain(root);
                writer.WriteEndObject();
            }
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
