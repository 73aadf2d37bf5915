using System.Text;

namespace Torlalia.Export.Csv;

/// <summary>
/// Writes a table as RFC 4180 text: CRLF line ends, and a field holding a comma, a double quote
/// or a line break enclosed in double quotes, with its own quotes doubled.
/// </summary>
internal static class CsvFile
{
    /// <summary>Writes the heading line and the rows to <paramref name="path"/>, overwriting it. UTF-8
    /// with a byte-order mark, so a spreadsheet reads "mm²" and the jumper marks as written.</summary>
    public static void Write(string path, IReadOnlyList<string> headings, IEnumerable<IReadOnlyList<string>> rows)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var text = new StringBuilder();
        AppendLine(text, headings);
        foreach (var row in rows) AppendLine(text, row);
        File.WriteAllText(path, text.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
    }

    /// <summary>One field, quoted only when it must be: <c>a"b</c> becomes <c>"a""b"</c>.</summary>
    public static string Field(string value) =>
        value.AsSpan().IndexOfAny(",\"\r\n") < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

    private static void AppendLine(StringBuilder text, IReadOnlyList<string> fields) =>
        text.Append(string.Join(",", fields.Select(Field))).Append("\r\n");
}
