/*
 * Tests the App's per-user files: the palette preferences, the user symbol store's file naming and
 * deletion, and the ribbon's recent-symbol gallery. Each test gets its own temporary folder, which
 * Dispose deletes recursively, so files written by one test never reach another. The preference
 * tests check persistence by calling Load a second time on the same path and reading back what the
 * first instance wrote. No save call appears anywhere, so every change has to reach the file on
 * its own.
 */
using Torlalia.App.Library;
using Torlalia.Core;

namespace Torlalia.Tests.App;

/// <summary>The App's per-user files: the palette preferences, the user symbol folder and the ribbon's recents.</summary>
public sealed class UserFileTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a fresh, empty folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("crosswyers-user-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string PreferencesFile => Path.Combine(_folder, "symbol-preferences.json");

    [Fact]
    public void PalettePreferences_AreSavedOnEachChange_AndReadBackOnTheNextStart()
    {
        var preferences = UserSymbolPreferences.Load(PreferencesFile);
        preferences.ToggleFavourite(new SymbolDefId("builtin.motor"));
        Assert.True(preferences.NoteChosen(new SymbolDefId("builtin.lamp")));
        Assert.True(preferences.SetCategoryOrder(["Loads and actuators", "Switching devices"]));
        preferences.SetCategoryExpanded("Switching devices", true);

        // Nothing is saved explicitly, so this second Load sees all four changes only if each one
        // wrote the file as it happened.
        var again = UserSymbolPreferences.Load(PreferencesFile);

        Assert.True(again.IsFavourite(new SymbolDefId("builtin.motor")));
        Assert.Equal([new SymbolDefId("builtin.lamp")], again.Recent);
        Assert.Equal(["Loads and actuators", "Switching devices"], again.CategoryOrder);
        Assert.True(again.IsCategoryExpanded("Switching devices"));
        // Only the category that was set expanded reads back as expanded, and a category that was
        // never set reads as collapsed.
        Assert.False(again.IsCategoryExpanded("Loads and actuators"));
    }

    [Fact]
    public void NoteChosen_ReportsNoChange_WhenTheSymbolIsAlreadyTheMostRecent()
    {
        var preferences = UserSymbolPreferences.Load(PreferencesFile);
        preferences.NoteChosen(new SymbolDefId("a"));

        // Choosing the symbol that already heads the recents returns false, which signals that
        // nothing changed.
        Assert.False(preferences.NoteChosen(new SymbolDefId("a")));
    }

    [Fact]
    public void Recents_KeepOnlyTheNewest()
    {
        var preferences = UserSymbolPreferences.Load(PreferencesFile);
        // The loop runs RecentCapacity + 1 times, with i going from 0 to the capacity inclusive.
        // That is one symbol more than fits, so the oldest, s0, is pushed out and the newest ends
        // up at index 0.
        for (int i = 0; i <= UserSymbolPreferences.RecentCapacity; i++)
            preferences.NoteChosen(new SymbolDefId("s" + i));

        Assert.Equal(UserSymbolPreferences.RecentCapacity, preferences.Recent.Count);
        Assert.Equal(new SymbolDefId("s" + UserSymbolPreferences.RecentCapacity), preferences.Recent[0]);
        Assert.DoesNotContain(new SymbolDefId("s0"), preferences.Recent);
    }

    [Fact]
    public void ForgetMissingCategories_KeepsTheOrderWhileASearchShowsNoCategories_AndDropsGoneOnes()
    {
        var preferences = UserSymbolPreferences.Load(PreferencesFile);
        preferences.SetCategoryOrder(["A", "B"]);

        // An empty list of present categories, as when a search shows none, leaves the order
        // untouched. A non-empty list keeps only the stored names that still exist, in their
        // stored order, so A is dropped and the new C is not added.
        preferences.ForgetMissingCategories([]);
        Assert.Equal(["A", "B"], preferences.CategoryOrder);

        preferences.ForgetMissingCategories(["B", "C"]);
        Assert.Equal(["B"], preferences.CategoryOrder);
    }

    [Fact]
    public void Forget_DropsADeletedSymbolFromFavouritesAndRecents()
    {
        var preferences = UserSymbolPreferences.Load(PreferencesFile);
        var id = new SymbolDefId("user.mine");
        preferences.ToggleFavourite(id);
        preferences.NoteChosen(id);

        preferences.Forget(id);

        Assert.False(preferences.IsFavourite(id));
        // The recents are read through a fresh Load, which shows that Forget also writes the file.
        Assert.Empty(UserSymbolPreferences.Load(PreferencesFile).Recent);
    }

    [Fact]
    public void ADamagedPreferencesFile_ReadsAsEmpty_AndResetHasNothingToUndo()
    {
        // The JSON is cut off mid-array, and Load reads it as empty preferences rather than
        // throwing.
        File.WriteAllText(PreferencesFile, "{ \"favourites\": [ \"a\", ");

        var preferences = UserSymbolPreferences.Load(PreferencesFile);

        Assert.Empty(preferences.Favourites);
        // With no category order stored, a reset has nothing to change and returns false.
        Assert.False(preferences.ResetCategoryOrder());
    }

    [Fact]
    public void UserSymbolStore_DeletesTheSymbolsFile_AndRefusesAnIdThatIsNoFileName()
    {
        var id = new SymbolDefId("user.pump");
        var path = UserSymbolStore.PathOf(id, _folder);
        File.WriteAllText(path, "{}");

        UserSymbolStore.Delete(id, _folder);

        Assert.Equal(Path.Combine(_folder, "user.pump.json"), path);
        Assert.False(File.Exists(path));
        // A symbol's path is the folder plus the id plus ".json". An id with a separator and ".."
        // is refused with ArgumentException, so no path can lead outside the folder.
        Assert.Throws<ArgumentException>(() => UserSymbolStore.PathOf(new SymbolDefId("user/../pump"), _folder));
    }

    [Fact]
    public void PerUserFiles_LiveInARootedFolder_BesideEachOther()
    {
        Assert.True(Path.IsPathRooted(UserSymbolPreferences.DefaultPath));
        // Both default locations are rooted, and the preferences file sits in the same parent
        // folder as the user symbol folder.
        Assert.Equal(Path.GetDirectoryName(UserSymbolPreferences.DefaultPath), Path.GetDirectoryName(UserSymbolStore.Directory));
    }

    [Fact]
    public void RibbonGallery_ShowsTheMostRecentFirst_ToppedUpInLibraryOrder()
    {
        var recents = new RecentSymbols();
        recents.Touch("lamp");
        recents.Touch("motor");
        recents.Touch("lamp");

        // Touching lamp, then motor, then lamp leaves lamp first and motor second. The third slot
        // is topped up from the library list with the first id not already shown, which is fuse,
        // and relay is cut off by the limit of 3.
        Assert.Equal(["lamp", "motor", "fuse"], recents.GalleryIds(["fuse", "lamp", "motor", "relay"], 3));
    }
}
