namespace Torlalia.App.Updates;

using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

/// <summary>
/// The production <see cref="IUpdateService"/>. It reads the release feed's own <c>latest.json</c>
/// from the public update feed, or from a local fixture file.
///
/// <para>The contract:</para>
/// <list type="bullet">
/// <item><description>There is no wire signature and no verifier, so an unverifiable manifest may never
/// reach execution. While <see cref="ManifestSigning"/>'s <c>Enabled</c> is set, every check refuses the
/// manifest instead of downloading.</description></item>
/// <item><description>Acceptance is by <b>build number, never by version string</b>: the remote <c>build</c>
/// must beat the build of <see cref="AppVersionInfo.Current"/>.</description></item>
/// <item><description>The artefact carries a <b>declared byte length</b>, so a partial download is
/// detectable and not silently run. The download is checked against that length <i>and</i> against the
/// manifest's <c>sha256</c>.</description></item>
/// <item><description>For a mandatory release, the check result's message says that the update is
/// required.</description></item>
/// </list>
///
/// <para>The apply path is <b>download, then launch.</b> It downloads the published installer. When the
/// installer's length and sha256 match <c>latest.json</c>, it launches it with shell execute and shuts this
/// copy down. A verification failure refuses before launch and leaves the copy untouched.</para>
///
/// </summary>
/// <remarks>
/// The constructor seams (manifest source, handler, probe, installer launcher, temp directory) keep the
/// check-and-apply contract testable on any machine.
/// </remarks>
public sealed class ManifestUpdateService : IUpdateService
{
    /// <summary>The same-origin header a genuine CrossBribera manifest carries.</summary>
    public const string ExpectedProductName = "CrossBribera";

    // A feed read that waits forever wedges the update check, so both legs are bounded. The connect
    // bound is explicit because the handler's default is indefinite.
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The manifest leg gets a short bound because it is at most 64 KB; the download leg gets a
    /// long one for a full installer.
    /// </summary>
    private static readonly TimeSpan ManifestTimeout = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(30);

    /// <summary>64 KB caps memory for a response that is not a manifest.</summary>
    private const int ManifestByteLimit = 64 * 1024;

    // Where the remote manifest is read from. Production: the public release feed; tests: a local
    // fixture file this code can exercise end to end.
    private readonly string _source;
    /// <summary>
    /// Decided once at construction, so a fixture file deleted later is then treated as an address
    /// to fetch.
    /// </summary>
    private readonly bool _sourceIsLocal;                 // a fixture file rather than an address to fetch

    /// <summary>
    /// Lazy so a fixture-only instance never builds a client or a socket handler.
    /// </summary>
    private readonly Lazy<HttpClient> _http;
    private readonly Func<bool> _installedProbe;            // Velopack's IsInstalled, behind a seam
    private readonly Action<string> _runInstaller;            // launch the downloaded setup exe, then close
    private readonly string _downloadDirectory;

    // The check's result, held so the apply acts on what was checked rather than re-reading the sources
    // and possibly acting on a newer remote than the person was shown.
    private UpdateManifest? _pending;

    // ---------------------------------------------------------------------- construction

    public ManifestUpdateService(
        string? manifestSource = null,
        HttpMessageHandler? httpHandler = null,
        Func<bool>? installedProbe = null,
        Action<string>? runInstaller = null,
        string? downloadDirectory = null)
    {
        _source = manifestSource ?? UpdateFeed.Current;
        _sourceIsLocal = IsLocalPath(_source);
        // The handler is captured here and used only on first network use, so a test handler
        // passed in must outlive the service.
        _http = new Lazy<HttpClient>(() => BuildClient(httpHandler));
        _installedProbe = installedProbe ?? DefaultInstalledProbe;
        _runInstaller = runInstaller ?? LaunchAndShutDown;
        _downloadDirectory = downloadDirectory ?? Path.GetTempPath();
    }

    private static HttpClient BuildClient(HttpMessageHandler? handler)
    {
        // Every feed request carries the product's User-Agent.
        var http = handler is null
            ? new HttpClient(new SocketsHttpHandler { ConnectTimeout = ConnectTimeout, AllowAutoRedirect = true })
            : new HttpClient(handler);
        // With the client timeout infinite, the per-leg CancellationTokenSource is the only bound;
        // a leg without one would wait forever.
        http.Timeout = Timeout.InfiniteTimeSpan;           // each leg carries its own CancellationToken
        http.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue(ExpectedProductName, AppVersionInfo.Current));
        http.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("(Windows; UpdateClient)"));
        return http;
    }

    // ---------------------------------------------------------------------- IUpdateService

    public async Task<UpdateCheckResult> CheckAsync()
    {
        try
        {
            // A copy that is not installed has nothing for an installer to replace, so it stops
            // before any read of the feed.
            if (!_installedProbe())
                return UpdateCheckResult.NotInstalled();

            var text = _sourceIsLocal
                ? await File.ReadAllTextAsync(_source).ConfigureAwait(false)
                : await FetchManifestAsync().ConfigureAwait(false);

            // This test runs after the read but before parsing, so while signing is enabled no
            // manifest content reaches Parse.
            if (ManifestSigning.Enabled)
                return UpdateCheckResult.CheckFailed("manifest signing is enabled but no verifier is implemented; refusing the manifest");

            var manifest = UpdateManifest.Parse(text);

            if (!string.Equals(manifest.Name, ExpectedProductName, StringComparison.Ordinal))
                return UpdateCheckResult.CheckFailed($"the manifest describes '{manifest.Name}', not {ExpectedProductName}");

            // The download leg is HTTPS; a fixture's local path is the one exception to it.
            if (!_sourceIsLocal && !manifest.UrlIsHttps)
                return UpdateCheckResult.CheckFailed("the manifest's download URL is not https");

            // A malformed installed version throws a FormatException here, which the catch turns
            // into CheckFailed with _pending cleared.
            if (!UpdateBuild.IsNewer(manifest.Build, AppVersionInfo.Current))
            {
                _pending = null;
                return UpdateCheckResult.UpToDate(AppVersionInfo.Current);
            }

            // Only an accepted manifest is kept; every other path above returns without touching
            // _pending, so an earlier accepted manifest stays pending after a later failed check
            // that returns before this point.
            _pending = manifest;
            return UpdateCheckResult.Available(AppVersionInfo.Current, manifest.Version, manifest.Notes, manifest.Mandatory);
        }
        catch (Exception ex)
        {
            _pending = null;
            return UpdateCheckResult.CheckFailed(ex.Message);
        }
    }

    public async Task<UpdateCheckResult> ApplyAndRestartAsync(IProgress<double>? progress = null)
    {
        // With nothing pending, apply reports up to date rather than failing, so a call before any
        // check is harmless.
        if (_pending is not { } manifest)
            return UpdateCheckResult.UpToDate(AppVersionInfo.Current);

        // A fresh GUID per attempt means two attempts never write or run the same file.
        var target = Path.Combine(_downloadDirectory, $"CrossBribera-Update-{Guid.NewGuid():N}.exe");
        try
        {
            if (manifest.UrlIsHttps)
                await DownloadAsync(manifest.Url, target, manifest.Size, progress).ConfigureAwait(false);
            else if (_sourceIsLocal && IsLocalPath(manifest.Url))
            {
                // The fixture branch needs both a local manifest source and a local artefact path;
                // a local path from a remote manifest falls through to the refusal.
                File.Copy(manifest.Url, target, overwrite: true);
                progress?.Report(1d);
            }
            else
                return UpdateCheckResult.ApplyFailed("the manifest's download URL is not https");

            // The length check comes before hashing so a truncated download is rejected without
            // reading it twice.
            var written = new FileInfo(target).Length;
            if (written != manifest.Size)
                return Reject(target, $"the download is {written} bytes where the manifest says {manifest.Size}");

            var digest = await Sha256OfAsync(target).ConfigureAwait(false);
            if (!string.Equals(digest, manifest.Sha256, StringComparison.OrdinalIgnoreCase))
                return Reject(target, "the download's SHA-256 does not match the manifest");

            // Launch happens only after both the length and the SHA-256 checks have passed; if the
            // launcher throws, the catch deletes the file.
            _runInstaller(target);
            return UpdateCheckResult.InstallerLaunched();
        }
        catch (Exception ex)
        {
            // Never leave a partial artefact behind for a later step to find and run.
            TryDelete(target);
            // _pending is left in place, so the person can retry the same checked release.
            return UpdateCheckResult.ApplyFailed(ex.Message);
        }
    }

    private static UpdateCheckResult Reject(string path, string why)
    {
        TryDelete(path);
        return UpdateCheckResult.ApplyFailed($"{why}. The file was deleted and was not run");
    }

    // ---------------------------------------------------------------------- the network legs

    private async Task<string> FetchManifestAsync()
    {
        // One token covers connect, headers and body, so the 20 seconds bound the whole manifest
        // read.
        using var cts = new CancellationTokenSource(ManifestTimeout);
        using var request = new HttpRequestMessage(HttpMethod.Get, _source);
        request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true, NoStore = true };
        // ResponseHeadersRead lets the status and final scheme be checked, and the body capped,
        // before any of it is buffered.
        using var response = await _http.Value.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"the update server answered HTTP {(int)response.StatusCode}");
        // RequestMessage.RequestUri is the final address after redirects, so this tests where the
        // bytes actually came from.
        RequireHttpsEnd(response);

        var bytes = await ReadCappedAsync(response, cts.Token).ConfigureAwait(false);
        // The body is decoded as UTF-8 whatever charset the response declares.
        return Encoding.UTF8.GetString(bytes);
    }

    private async Task DownloadAsync(string url, string path, long totalBytes, IProgress<double>? progress)
    {
        // This 30-minute token spans the whole body copy, not just the headers.
        using var cts = new CancellationTokenSource(DownloadTimeout);
        using var response = await _http.Value.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"the update server answered HTTP {(int)response.StatusCode} for the download");
        RequireHttpsEnd(response);

        await using var source = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
        // File.Create truncates, though the GUID name means the path is new.
        await using var target = File.Create(path);
        var buffer = new byte[81920];
        long done = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cts.Token).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cts.Token).ConfigureAwait(false);
            done += read;
            // A non-positive size never reaches here from a parsed manifest; the guard only avoids
            // dividing by zero. Progress is clamped at 1 when the server sends more than declared.
            if (totalBytes > 0)
                progress?.Report(Math.Min(1d, (double)done / totalBytes));
        }
    }

    /// <summary>The end URL must still be https. A redirect off the channel may be an attacker moving the
    /// artefact, so nothing here trusts it.</summary>
    private static void RequireHttpsEnd(HttpResponseMessage response)
    {
        var end = response.RequestMessage?.RequestUri;
        if (end is null || !string.Equals(end.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("the request was redirected off https, which the update contract refuses");
    }

    private static async Task<byte[]> ReadCappedAsync(HttpResponseMessage response, CancellationToken ct)
    {
        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct).ConfigureAwait(false)) > 0)
        {
            buffer.Write(chunk, 0, read);
            // The check runs after each write, so at most one 8 KB chunk past the limit is ever
            // held.
            if (buffer.Length > ManifestByteLimit)
                throw new InvalidOperationException("the manifest is larger than 64 KB, which latest.json never is");
        }
        return buffer.ToArray();
    }

    private static async Task<string> Sha256OfAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream).ConfigureAwait(false);
        // ToHexString yields uppercase, hence the case-insensitive comparison with the manifest's
        // digest.
        return Convert.ToHexString(hash);
    }

    private static void TryDelete(string path)
    {
        try
        {
            // Exists first, so deleting a file that was never created is a no-op rather than a
            // caught exception.
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The OS reaps a temp file that will not delete. Such a file is never run.
        }
    }

    // ---------------------------------------------------------------------- production seams

    /// <summary>
    /// Velopack's <c>IsInstalled</c>, behind the constructor's seam. The manager is built over the
    /// default feed URL.
    /// </summary>
    private static bool DefaultInstalledProbe()
    {
        try
        {
            // Any failure to build the manager counts as not installed, which turns the check into
            // NotInstalled rather than an error.
            return new Velopack.UpdateManager(UpdateFeed.DefaultUrl).IsInstalled;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Launches the downloaded installer with shell execute, then closes this copy so the installer can
    /// replace it. The start goes first, so a refused launch throws and is reported. The shutdown is then
    /// posted behind it on the dispatcher.
    /// </summary>
    private static void LaunchAndShutDown(string installerPath)
    {
        // Process.Start throws before the shutdown is posted, so a refused launch leaves the app
        // running and the apply reports the failure.
        Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
        // InvokeAsync queues the shutdown, so ApplyAndRestartAsync returns its InstallerLaunched
        // result before the app closes.
        Application.Current?.Dispatcher.InvokeAsync(() => Application.Current?.Shutdown());
    }

    /// <summary>The copy's only local-file channel is a test fixture; the production feed is a URL.</summary>
    private static bool IsLocalPath(string source) =>
        !source.StartsWith("http", StringComparison.OrdinalIgnoreCase) && File.Exists(source);
}
