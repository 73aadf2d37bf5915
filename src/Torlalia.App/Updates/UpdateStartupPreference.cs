using System.IO;
using System.Text;
using System.Text.Json;
using Torlalia.App.Library;

namespace Torlalia.App.Updates;

// Whether the app checks for updates when it starts. Checking is on by
// default, and the setting can switch it off. It is kept in its own small
// JSON file beside UserSymbolPreferences' file.
public sealed class UpdateStartupPreference
{
    /// <summary>
    /// The name is joined to the preferences folder's directory, so both settings files always sit
    /// side by side.
    /// </summary>
    private const string FileName = "update-preferences.json";

    public UpdateStartupPreference(string? filePath = null)
    {
        FilePath = filePath
            ?? Path.Combine(
                Path.GetDirectoryName(UserSymbolPreferences.DefaultPath)!,
                FileName);
    }

    public string FilePath { get; }

    // A missing file and any read problem both answer true. Only an explicit
    // false in the file turns checking off.
    public bool CheckOnStartup
    {
        get
        {
            try
            {
                if (!File.Exists(FilePath)) return true;

                using var document = JsonDocument.Parse(File.ReadAllBytes(FilePath));
                // A missing property, true, null, a number or a string all keep checking on; only
                // the JSON literal false disables it.
                return !document.RootElement.TryGetProperty(
                           "checkOnStartup", out var value)
                       || value.ValueKind != JsonValueKind.False;
            }
            catch (Exception e) when (e is IOException
                                      or UnauthorizedAccessException
                                      or JsonException)
            {
                // Unreadable or malformed files fall back to the default rather than blocking
                // startup.
                return true;
            }
        }
    }

    public void Save(bool checkOnStartup)
    {
        try
        {
            // A bare file name has no directory part, and creating it is then skipped.
            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

            // Written by hand with no byte-order mark, so the reader's JsonDocument.Parse sees
            // plain UTF-8 JSON.
            File.WriteAllText(FilePath,
                "{\n  \"checkOnStartup\": "
                + (checkOnStartup ? "true" : "false")
                + "\n}\n",
                new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
