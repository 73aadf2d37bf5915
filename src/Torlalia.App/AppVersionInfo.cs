using System.Reflection;

namespace Torlalia.App;

/// <summary>The running copy's version, as saved files and update checks name it.</summary>
public static class AppVersionInfo
{
    /// <summary>The entry assembly's informational version (the project's <c>Version</c>).</summary>
    public static string Current { get; } =
        (Assembly.GetEntryAssembly() ?? typeof(AppVersionInfo).Assembly)
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
}
