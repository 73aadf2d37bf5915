using System.IO;
using System.Text.Json;
using Torlalia.App.Library;

namespace Torlalia.App.Canvas;

/// <summary>
/// The single-user app's remembered presentation choice for the schematic's symbol-group cue, stored next to the other
/// per-user state (<see cref="UserSymbolPreferences"/>). Defaults to visible when no preference has been saved yet.
/// </summary>
public sealed class SymbolLinkPreference
{
    private const string FileName = "view-preferences.json";

    public SymbolLinkPreference(string? filePath = null)
    {
        // The file sits in the same folder as the user symbol preferences.
        FilePath = filePath ?? Path.Combine(Path.GetDirectoryName(UserSymbolPreferences.DefaultPath)!, FileName);
    }

    public string FilePath { get; }

    public bool ShowSymbolLinks
    {
        get
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return true;
                }
                using JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(FilePath));
                // Only an explicit false hides the links; a missing key, or a value of any other
                // kind, keeps them shown.
                return !(document.RootElement.TryGetProperty("showSymbolLinks", out JsonElement flag) && flag.ValueKind == JsonValueKind.False);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                return true;        // a damaged sidecar is a visual nicety, not document data; fall back to the documented dashed-line default
            }
        }
    }

    public void Save(bool showSymbolLinks)
    {
        try
        {
            string? directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The JSON is written by hand without a byte order mark; it is a single boolean, so
            // there is nothing to escape.
            File.WriteAllText(FilePath, "{\n  \"showSymbolLinks\": " + (showSymbolLinks ? "true" : "false") + "\n}\n", new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A view preference is not document data; if it cannot be remembered for the next launch, the current session still works.
        }
    }
}
