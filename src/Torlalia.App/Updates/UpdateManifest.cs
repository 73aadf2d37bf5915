namespace Torlalia.App.Updates;

using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>
/// What a published <c>latest.json</c> says about the newest build, parsed and validated. It holds the
/// product name, the version and its build number, and when it was published. It also holds where the
/// installer is, its SHA-256 and byte length, whether it is mandatory, and its release notes.
/// </summary>
public sealed record UpdateManifest(
    string Name,
    string Version,
    long Build,
    DateTimeOffset Published,
    string Url,
    string Sha256,
    long Size,
    bool Mandatory,
    string Notes)
{
    /// <summary>Whether <see cref="Url"/> is an absolute https address rather than a local path.</summary>
    public bool UrlIsHttps =>
        Uri.TryCreate(Url, UriKind.Absolute, out var url)
        && string.Equals(url.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Parses and validates the manifest text. It throws <see cref="ManifestFormatException"/> on a missing,
    /// mistyped or out-of-range field.
    /// </summary>
    public static UpdateManifest Parse(string json)
    {
        // A null text throws ArgumentNullException, not ManifestFormatException; in CheckAsync
        // both become CheckFailed.
        ArgumentNullException.ThrowIfNull(json);

        JsonDocument document;
        try
        {
            // Only JsonException is rewrapped; other exceptions from parsing pass through
            // unchanged.
            document = JsonDocument.Parse(json);
        }
        catch (JsonException ex)
        {
            throw new ManifestFormatException($"latest.json is not valid JSON: {ex.Message}");
        }

        // Every string is copied out before the document is disposed, so the record holds no
        // pooled buffers.
        using (document)
        {
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw new ManifestFormatException("latest.json must be a JSON object.");

            var root = document.RootElement;
            var name = RequireString(root, "name");
            var version = RequireString(root, "version");

            var build = RequireInteger(root, "build");
            // Zero and negatives are refused, so a parsed build is always at least 1.
            if (build <= 0)
                throw new ManifestFormatException($"'build' must be a positive integer, not {build}.");

            var publishedText = RequireString(root, "published");
            // TryParse accepts more than ISO-8601, so the message names a stricter format than the
            // check enforces. A value without an offset is read as local time.
            if (!DateTimeOffset.TryParse(publishedText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var published))
                throw new ManifestFormatException($"'published' is not an ISO-8601 timestamp: '{publishedText}'.");

            var download = RequireString(root, "url");
            ValidateUrl(download);

            // Only the digest is trimmed; the other strings are kept as written.
            var sha256 = RequireString(root, "sha256").Trim();
            // Case is not checked here; the comparison with the computed digest ignores case.
            if (sha256.Length != 64 || !sha256.All(Uri.IsHexDigit))
                throw new ManifestFormatException("'sha256' must be 64 hexadecimal characters.");

            var size = RequireInteger(root, "size");
            // Zero is refused because the apply path compares the written length with this value
            // and an empty installer would pass.
            if (size <= 0)
                throw new ManifestFormatException($"'size' must be a positive byte count, not {size}.");

            var mandatory = RequireBool(root, "mandatory");
            var notes = RequireString(root, "notes", allowEmpty: true);

            return new(name, version, build, published, download, sha256, size, mandatory, notes);
        }
    }

    /// <summary>The download must be an absolute https URL or, for a local fixture, a rooted path.</summary>
    private static void ValidateUrl(string url)
    {
        // A rooted path passes here too, so the https requirement for remote manifests is enforced
        // by the service, not by the parser.
        var isHttps = Uri.TryCreate(url, UriKind.Absolute, out var parsed)
            && string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        if (!isHttps && !Path.IsPathRooted(url))
            throw new ManifestFormatException("'url' must be an absolute https URL.");
    }

    private static JsonElement Require(JsonElement root, string field)
    {
        if (!root.TryGetProperty(field, out var value))
            throw new ManifestFormatException($"the manifest has no '{field}' field.");

        return value;
    }

    private static string RequireString(JsonElement root, string field, bool allowEmpty = false)
    {
        var value = Require(root, field);
        if (value.ValueKind != JsonValueKind.String)
            throw new ManifestFormatException($"'{field}' must be a string.");

        // GetString on a String element is not null; the fallback only satisfies the nullable
        // type.
        var text = value.GetString() ?? "";
        if (!allowEmpty && string.IsNullOrWhiteSpace(text))
            throw new ManifestFormatException($"'{field}' must not be empty.");

        return text;
    }

    private static long RequireInteger(JsonElement root, string field)
    {
        var value = Require(root, field);
        // A fractional or out-of-range number fails TryGetInt64 and is reported as not an integer.
        if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out var number))
            throw new ManifestFormatException($"'{field}' must be an integer.");

        return number;
    }

    private static bool RequireBool(JsonElement root, string field)
    {
        var value = Require(root, field);
        // Strings such as "true" and numbers are refused; only JSON true or false pass.
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => throw new ManifestFormatException($"'{field}' must be true or false."),
        };
    }
}
