/*
 * Checks two small App rules: reading an update manifest's JSON and deciding whether its build
 * number beats a running version string, and clamping a floating panel's bounds onto a screen.
 * Each test starts from the same manifest text or a fresh default layout, so no state passes
 * between tests.
 */
using Torlalia.App.Layout;
using Torlalia.App.Updates;

namespace Torlalia.Tests.App;

/// <summary>The update manifest's parse and build rule, and where a floating panel may be.</summary>
public sealed class UpdateAndLayoutTests
{
    /// <summary>
    /// The manifest holds every field Parse needs, and the digest test builds its broken copy by
    /// renaming one key, so this text must keep the exact "sha256" key.
    /// </summary>
    private const string Manifest = """
        { "name": "CrossBribera", "version": "1.2.0", "build": 1002000, "published": "2026-01-01T00:00:00Z",
          "url": "https://updates.example/crosswyers/setup.exe",
          "sha256": "0000000000000000000000000000000000000000000000000000000000000000",
          "size": 1024, "mandatory": false, "notes": "" }
        """;

    [Fact]
    public void AManifestForANewerBuild_IsReadAndAccepted()
    {
        var manifest = UpdateManifest.Parse(Manifest);

        Assert.Equal("1.2.0", manifest.Version);
        Assert.True(manifest.UrlIsHttps);
        // The manifest's build 1002000 is weighed against version strings: "1.1.9" is older and
        // gives true, while "1.2.0", the manifest's own version, gives false, so only a strictly
        // greater build counts as newer.
        Assert.True(UpdateBuild.IsNewer(manifest.Build, "1.1.9"));
        Assert.False(UpdateBuild.IsNewer(manifest.Build, "1.2.0"));
    }

    [Fact]
    public void AManifestWithoutItsDigest_IsAFormatError()
    {
        // Renaming only the key leaves the JSON well formed, so the failure comes from the absent
        // field, and the message must name it.
        var broken = Manifest.Replace("\"sha256\"", "\"digest\"");

        var error = Assert.Throws<ManifestFormatException>(() => UpdateManifest.Parse(broken));
        Assert.Contains("sha256", error.Message);
    }

    [Fact]
    public void AFloatingPanel_IsClampedBackOntoTheScreen_AndNonsenseBoundsAreRefused()
    {
        var layout = PanelLayout.CreateDefault();
        var screen = new PanelBounds(x: 0, y: 0, width: 1920, height: 1080);

        // The request is far off screen: x 3000 comes back to the screen width minus
        // MinimumVisibleOnScreen, y -50 to 0, width 100 to MinFloatWidth, and height 900 stays.
        // The call still returns true because the bounds were corrected rather than refused.
        Assert.True(layout.SetFloatBounds(PanelId.Palette, new PanelBounds(x: 3000, y: -50, width: 100, height: 900), screen));
        var placed = layout.FloatBoundsOf(PanelId.Palette);
        Assert.Equal(new PanelBounds(x: 1920 - PanelLayout.MinimumVisibleOnScreen, y: 0, width: PanelLayout.MinFloatWidth, height: 900), placed);

        // A NaN width is refused with false, and the bounds stored by the earlier clamp stay as
        // they were.
        Assert.False(layout.SetFloatBounds(PanelId.Palette, new PanelBounds(x: 0, y: 0, width: double.NaN, height: 10), screen));
        Assert.Equal(placed, layout.FloatBoundsOf(PanelId.Palette));
    }
}
