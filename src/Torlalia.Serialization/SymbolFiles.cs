using Torlalia.Core.Symbols;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Json;
using Torlalia.Serialization.Mapping;

namespace Torlalia.Serialization;

/// <summary>
/// Reads <c>.json</c> symbol files — the symbol library (SPEC §3.4).
/// </summary>
/// <remarks>
/// A symbol file IS named by its own <c>symbolId</c>: <c>motor_3ph.json</c> declares
/// <c>"symbolId": "motor_3ph"</c>, so a definition is addressed by the id inside it. A file that
/// declares an id its name does not carry cannot be referenced and is reported here rather than loaded
/// under a name nothing can reach.
/// </remarks>
public static class SymbolFileReader
{
    /// <summary>
    /// The shipped <c>torlalia-std</c> geometry unit, in millimetres.
    /// </summary>
    public const double DefaultBaseGridMm = 2.5;

    /// <summary>
    /// Reads and validates one <c>.json</c> symbol file.
    /// </summary>
    /// <param name="path">The file to read.</param>
    /// <param name="baseGridMm">
    /// The project's normative geometry unit, in millimetres: every symbol dimension snaps to it.
    /// Defaults to the shipped <c>torlalia-std</c> grid.
    /// </param>
    /// <returns>The validated definition.</returns>
    /// <exception cref="ProjectFormatException">The file is malformed, or fails symbol validation.</exception>
    public static SymbolDefinition ReadFromFile(string path, double baseGridMm = DefaultBaseGridMm)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(baseGridMm);

        // Only the file name, not the directory, is compared against the declared id, so a symbol
        // file can live in any folder.
        string fileName = Path.GetFileName(path);
        SymbolDto dto = TorlaliaJson.Deserialize<SymbolDto>(TorlaliaJson.ParseNode(File.ReadAllBytes(path), fileName), fileName);

        // The comparison is ordinal, so "Motor_3ph.json" declaring "motor_3ph" is rejected even on
        // a case-insensitive file system.
        string expectedFileName = dto.SymbolId + ".json";
        if (!string.Equals(fileName, expectedFileName, StringComparison.Ordinal))
        {
            throw new ProjectFormatException(
                $"'{fileName}' declares symbolId '{dto.SymbolId}' but the file must be named '{expectedFileName}'.");
        }

        // Mapping happens before validation because Validate works on the model, not on the DTO; a
        // DTO that cannot be mapped fails here with whatever the mapper throws.
        SymbolDefinition symbol = SymbolMapper.FromDto(dto);
        // Every problem is collected rather than stopping at the first, so one exception reports
        // them all.
        List<string> problems = symbol.Validate(baseGridMm).ToList();
        if (problems.Count > 0)
        {
            throw new ProjectFormatException(
                $"'{fileName}' is not a valid symbol:{Environment.NewLine}{string.Join(Environment.NewLine, problems)}");
        }

        return symbol;
    }
}

/// <summary>
/// Writes <c>.json</c> symbol files (SPEC §3.4).
/// </summary>
public static class SymbolFileWriter
{
    /// <summary>
    /// Writes a symbol definition to <c>&lt;directory&gt;/&lt;symbolId&gt;.json</c> and returns the
    /// path — the file is named by the id the symbol declares, which is how a reference finds it.
    /// The file ends with a newline.
    /// </summary>
    /// <param name="symbol">The symbol to write. It must pass <see cref="SymbolDefinition.Validate"/>.</param>
    /// <param name="directory">The directory the file is written into; created if it does not exist.</param>
    /// <param name="baseGridMm">
    /// The project's normative geometry unit, in millimetres: every symbol dimension snaps to it.
    /// Defaults to the shipped <c>torlalia-std</c> grid.
    /// </param>
    /// <exception cref="ArgumentNullException">Any argument is null.</exception>
    /// <exception cref="ProjectFormatException">The symbol fails <see cref="SymbolDefinition.Validate"/>.</exception>
    public static string WriteToDirectory(
        SymbolDefinition symbol, string directory, double baseGridMm = SymbolFileReader.DefaultBaseGridMm)
    {
        ArgumentNullException.ThrowIfNull(symbol);
        ArgumentException.ThrowIfNullOrEmpty(directory);

        // Validation runs before the directory is created, so a rejected symbol leaves nothing
        // behind on disk.
        List<string> problems = symbol.Validate(baseGridMm).ToList();
        if (problems.Count > 0)
        {
            throw new ProjectFormatException(
                $"Refusing to write '{symbol.Id.Value}': the symbol is invalid:" +
                $"{Environment.NewLine}{string.Join(Environment.NewLine, problems)}");
        }

        Directory.CreateDirectory(directory);

        // The name is taken from the symbol's own id, which keeps the file name and the declared
        // id matching as ReadFromFile requires.
        string path = Path.Combine(directory, symbol.Id.Value + ".json");
        byte[] json = TorlaliaJson.SerializeToUtf8Bytes(SymbolMapper.ToDto(symbol));
        // The trailing newline is appended after serialization, so the file is always the JSON
        // bytes plus exactly one '\n'.
        File.WriteAllBytes(path, [.. json, (byte)'\n']);
        return path;
    }
}
