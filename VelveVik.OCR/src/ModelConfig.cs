/*
 * Reads settings from a simple YAML-style text file held as raw lines. Scalars are found by a
 * "key:" prefix on any line regardless of nesting. Lists are found as a "key:" line followed by "-
 * " items. Both pass their values through the same quote handling, and the typed getters fall back
 * to defaults when a value is missing or unparsable.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace VelveVik.OCR;

internal sealed class ModelConfig
{
    private readonly string[] _lines;

    private ModelConfig(string[] lines)
    {
        _lines = lines;
    }

    public static ModelConfig Load(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The OCR model configuration file is missing.", filePath);
        }

        return new ModelConfig(File.ReadAllLines(filePath));
    }

    public float GetFloat(string key, float defaultValue)
    {
        string? value = GetScalar(key);
        // The invariant culture makes the dot the decimal separator.
        return value is not null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result)
            ? result
            : defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        string? value = GetScalar(key);
        return value is not null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)
            ? result
            : defaultValue;
    }

    public float[] GetFloats(string key, float[] defaultValue)
    {
        List<string> items = GetList(key);
        float[] values = new float[items.Count];
        for (int i = 0; i < items.Count; i++)
        {
            if (!float.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
            {
                return defaultValue;
            }
        }

        // The default's length sets the expected count, so an unparsable list or one of any other
        // length returns the default.
        return values.Length == defaultValue.Length ? values : defaultValue;
    }

    public string? GetScalar(string key)
    {
        string prefix = key + ":";

        foreach (string rawLine in _lines)
        {
            string line = rawLine.Trim();

            // The first matching line with a non-empty value wins. Indentation is ignored, so a
            // nested key of the same name can match.
            if (line.StartsWith(prefix, StringComparison.Ordinal))
            {
                string value = line[prefix.Length..].Trim();
                if (value.Length > 0)
                {
                    return Unquote(value);
                }
            }
        }

        return null;
    }

    public List<string> GetList(string key)
    {
        string keyLine = key + ":";
        List<string> values = [];

        for (int i = 0; i < _lines.Length; i++)
        {
            string line = _lines[i];

            // Only a line that is exactly "key:" after trimming starts a list, not one with an
            // inline value.
            if (line.Trim() != keyLine)
            {
                continue;
            }

            int keyIndent = GetIndent(line);

            for (int j = i + 1; j < _lines.Length; j++)
            {
                string itemLine = _lines[j].TrimEnd('\r', '\n');
                int itemIndent = GetIndent(itemLine);

                // Items may sit at the key's indent or deeper, and the first line without "- " at
                // its indent ends the list. For example, "scale:", "- '1.0'", "- 2" gives ["1.0",
                // "2"].
                if (itemIndent < keyIndent || itemLine.Length < itemIndent + 2 || itemLine[itemIndent] != '-' || itemLine[itemIndent + 1] != ' ')
                {
                    break;
                }

                values.Add(Unquote(itemLine[(itemIndent + 2)..]));
            }

            // Only the first matching key is read.
            break;
        }

        return values;
    }

    private static int GetIndent(string line)
    {
        int indent = 0;
        // Only spaces count, so a tab-indented line has indent 0.
        while (indent < line.Length && line[indent] == ' ')
        {
            indent++;
        }

        return indent;
    }

    private static string Unquote(string value)
    {
        // Single-quoted values turn '' into ', double-quoted values have backslash escapes
        // resolved, and other values lose trailing whitespace.
        if (value.Length >= 2 && value[0] == '\'' && value[^1] == '\'')
        {
            return value[1..^1].Replace("''", "'");
        }

        return value.Length >= 2 && value[0] == '"' && value[^1] == '"' ? Regex.Unescape(value[1..^1]) : value.TrimEnd();
    }
}
