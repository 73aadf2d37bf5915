using System.IO;

namespace Torlalia.Serialization.Container;

/// <summary>Saves without ever leaving a half-written project at the target path: the container
/// is written to a temporary file beside it, then swapped in, the previous file kept as
/// <c>path + ".bak"</c>.</summary>
public static class AtomicProjectSaver
{
    /// <summary>Writes <paramref name="project"/> to <paramref name="path"/>, stamped modified now.</summary>
    /// <exception cref="IOException">The file could not be written or replaced.</exception>
    /// <exception cref="UnauthorizedAccessException">The folder or file is not writable.</exception>
    public static void SaveAtomic(Torlalia.Core.Documents.Project project, string path, string appVersion, DateTimeOffset created)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentException.ThrowIfNullOrEmpty(path);
        string full = Path.GetFullPath(path);
        string temporary = full + ".tmp";
        try
        {
            ProjectWriter.WriteToFile(project, temporary, new ProjectStamp(appVersion, created, DateTimeOffset.Now));
            if (File.Exists(full))
                File.Replace(temporary, full, full + ".bak");
            else
                File.Move(temporary, full);
        }
        finally
        {
            // A failed write or swap leaves no temporary file behind.
            if (File.Exists(temporary))
                File.Delete(temporary);
        }
    }
}
