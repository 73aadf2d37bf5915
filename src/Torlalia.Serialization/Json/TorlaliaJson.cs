using System.Buffers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Torlalia.Serialization.Json;

/// <summary>
/// The single place its <see cref="JsonSerializerOptions"/> are defined.
/// </summary>
/// <remarks>
/// Centralising the options is what makes the bytes deterministic: every part is produced through
/// here, so no two places can disagree. The DTOs are
/// plain records, so <see cref="JsonSerializer.Serialize{T}(Utf8JsonWriter,T,JsonSerializerOptions?)"/>
/// writes them in declaration order. Output is indented rather than minified because these parts are
/// text in a zip the user may open with an ordinary tool.
/// </remarks>
public static class TorlaliaJson
{
    /// <summary>
    /// Fixed two-space indentation and LF newlines keep the bytes identical across platforms;
    /// validation stays on so malformed writes throw instead of producing broken JSON.
    /// </summary>
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Indented = true,
        IndentCharacter = ' ',
        IndentSize = 2,
        NewLine = "\n",
        SkipValidation = false,
    };

    /// <summary>
    /// One shared, read-only instance; options cannot be altered after first use, so every part is
    /// written and read the same way.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = CreateOptions();

    private static JsonSerializerOptions CreateOptions()
    {
        // Enums must be written and read as names (integers are refused), numbers must be real
        // JSON numbers, and null properties are omitted, which is what lets the mappers use null
        // to mean "default".
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.Strict,
            ReadCommentHandling = JsonCommentHandling.Disallow,
            AllowTrailingCommas = false,
            WriteIndented = true,
            RespectRequiredConstructorParameters = true,
            // `MakeReadOnly()` needs an explicit resolver; each options instance gets its own.
            TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
            Converters = { new JsonStringEnumConverter(null, allowIntegerValues: false) },
        };

        // Freezing the options prevents any caller from changing settings that the deterministic
        // output relies on.
        options.MakeReadOnly();
        return options;
    }

    /// <summary>
    /// Serialises <paramref name="value"/> to UTF-8 bytes.
    /// </summary>
    public static byte[] SerializeToUtf8Bytes<T>(T value)
    {
        // The writer must be disposed, which flushes it, before the buffer is copied, or the
        // returned bytes may be incomplete.
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, WriterOptions))
        {
            JsonSerializer.Serialize(writer, value, Options);
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// Serialises an already-built document tree. This is the form a part takes whose
    /// <c>properties</c> bag holds arbitrary JSON and so cannot be a fixed record.
    /// </summary>
    public static byte[] SerializeNodeToUtf8Bytes(JsonNode? node)
    {
        // The same writer options as typed serialisation, so node-built parts are formatted
        // identically.
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, WriterOptions))
        {
            if (node is null)
            {
                // Writing a JSON null keeps the function total.
                writer.WriteNullValue();
            }
            else
            {
                // Passing the shared options keeps any converters consistent with typed output.
                node.WriteTo(writer, Options);
            }
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// Parses UTF-8 bytes into a document tree, rejecting comments and trailing commas.
    /// A <see langword="null"/> root literal is refused because every part
    /// this format defines is an object or an array.
    /// </summary>
    public static JsonNode ParseNode(byte[] utf8, string partName)
    {
        try
        {
            // These document options mirror the serializer's strictness, so tree parsing rejects
            // the same comments and trailing commas.
            var options = new JsonDocumentOptions
            {
                AllowTrailingCommas = false,
                CommentHandling = JsonCommentHandling.Disallow,
            };

            // Parse returns null only for a literal null root, which is reported as a format error
            // rather than returned.
            return JsonNode.Parse(utf8, default, options)
                ?? throw new ProjectFormatException($"'{partName}' contains a bare JSON null.");
        }
        catch (JsonException exception)
        {
            // Parser failures are rewrapped with the part name; the original exception is kept as
            // the inner cause.
            throw new ProjectFormatException($"'{partName}' is not valid JSON: {exception.Message}", exception);
        }
    }

    /// <summary>
    /// Materialises a typed part from a parsed document, mapping any schema deviation (a missing
    /// required property, a wrong type, an unknown discriminator) onto
    /// <see cref="ProjectFormatException"/>.
    /// </summary>
    public static T Deserialize<T>(JsonNode node, string partName)
    {
        try
        {
            // A null result, such as from a JSON null node, is turned into a format error so
            // callers never receive null.
            return JsonSerializer.Deserialize<T>(node, Options)
                ?? throw new ProjectFormatException($"'{partName}' deserialised to null.");
        }
        catch (JsonException exception)
        {
            // Missing required constructor parameters, wrong types and unknown enum names all
            // surface as JsonException and are reported here under the part name.
            throw new ProjectFormatException(
                $"'{partName}' does not match the expected schema: {exception.Message}", exception);
        }
    }
}
