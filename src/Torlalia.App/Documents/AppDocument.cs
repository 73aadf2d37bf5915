using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Engine.Connectivity;
using Torlalia.Engine.CrossReferences;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Validation;
using Torlalia.Engine.Validation.Rules;
using Torlalia.Rendering;
using Torlalia.Rendering.CrossReferences;
using Torlalia.Serialization.Container;

namespace Torlalia.App.Documents;

/// <summary>
/// The open document bundle: the model plus the engines that derive state
/// from it; built once per open project and disposed on close.
/// </summary>
public sealed class AppDocument : IDisposable
{
	/// <summary>
	/// Selection is view state held here, outside the project, so changing it raises
	/// SelectionChanged but emits nothing on the change bus.
	/// </summary>
	private readonly HashSet<ElementId> _selection = [];

	/// <summary>
	/// The package version that §12.2 stamps as the manifest's <c>AppVersion</c>.
	/// </summary>
	public static string AppVersion => AppVersionInfo.Current;

	/// <summary>
	/// Builds the bundle around a loaded project and wires the cross-reference
	/// source's element→reference lookup to the reference engine.
	/// </summary>
	/// <param name="project">The loaded project.</param>
	/// <param name="filePath">The file it came from, or <see langword="null"/> for new/recovered.</param>
	/// <param name="created">The file's creation time.</param>
	private AppDocument(Project project, string? filePath, DateTimeOffset created)
	{
		// Assumes the project has at least one page; Pages[0] below throws on an empty pages
		// section.
		Project = project;
		FilePath = filePath;
		Created = created;
		Changes = new DocumentChangeBus();
		Context = new DocumentContext(project, Changes);
		// The stack shares the context and its bus, so every executed command reaches the engines
		// subscribed below.
		Stack = new CommandStack(Context);
		CurrentPage = project.Pages[0];
		// An element that a command or an undo removes leaves the selection before anyone else hears of it.
		Changes.Changed += change =>
		{
			if (change is ElementRemoved removed && _selection.Remove(removed.ElementId))
				SelectionChanged?.Invoke();
		};
		// XRef and Nets subscribe to Changes and are released in Dispose; Tags and Linker take
		// only the project.
		XRef = new XRefEngine(project, Changes);
		Nets = new ConnectivityEngine(project, Changes);
		Tags = new TagAllocator(project);
		Linker = new TagLinker(project);
		// The net rules share this document's connectivity engine instead of building a separate
		// one.
		Validation = new ValidationEngine([
			..StandardRuleSet.CreateModelRules(),
			..TerminalRuleSet.CreateTerminalRules(),
			..PlugRuleSet.CreatePlugRules(),
			..NetRuleSet.CreateNetRules(Nets),
		]);

		// The source looks up through the live engine on each request, so marks follow the current
		// model.
		CrossReferences = EngineCrossReferenceSource.Create<MirrorEntry>(
			XRef.ReferenceFor,
			XRef.MirrorFor,
			entry => new MirrorRow(entry.SlotLabel, entry.Reference));
	}

	/// <summary>
	/// The loaded project.
	/// </summary>
	public Project Project { get; }

	/// <summary>
	/// The change bus mutations emit to.
	/// </summary>
	public DocumentChangeBus Changes { get; }

	/// <summary>
	/// The command execution context.
	/// </summary>
	public DocumentContext Context { get; }

	/// <summary>
	/// The top-level command stack — mutation's single triggerable path.
	/// </summary>
	public CommandStack Stack { get; }

	/// <summary>
	/// The page the canvas shows — never project state.
	/// </summary>
	public Page CurrentPage { get; private set; }

	/// <summary>
	/// The cross-reference engine.
	/// </summary>
	public XRefEngine XRef { get; }

	/// <summary>
	/// The connectivity engine.
	/// </summary>
	public ConnectivityEngine Nets { get; }

	/// <summary>
	/// The project-wide terminal tag allocator.
	/// </summary>
	public TagAllocator Tags { get; }

	/// <summary>
	/// The tag linker.
	/// </summary>
	public TagLinker Linker { get; }

	/// <summary>
	/// The validation engine (§13).
	/// </summary>
	public ValidationEngine Validation { get; }

	/// <summary>
	/// The cross-reference source the canvas paints marks from.
	/// </summary>
	public ICrossReferenceSource CrossReferences { get; }

	/// <summary>
	/// The file the document came from, or <see langword="null"/> before the
	/// first save.
	/// </summary>
	public string? FilePath { get; private set; }

	/// <summary>
	/// The file's creation time, preserved through saves.
	/// </summary>
	public DateTimeOffset Created { get; }

	/// <summary>
	/// The selected element ids.
	/// </summary>
	public IReadOnlySet<ElementId> Selection => _selection;

	/// <summary>
	/// Raised when the selection changes (not necessarily a data change).
	/// </summary>
	public event Action? SelectionChanged;

	/// <summary>
	/// Raised when the current page changes.
	/// </summary>
	public event Action? CurrentPageChanged;

	/// <summary>
	/// Makes a page current, clears the selection, and raises
	/// <see cref="CurrentPageChanged"/>.
	/// </summary>
	/// <param name="page">The page; ignored when not in the project or already current.</param>
	public void ShowPage(Page page)
	{
		// A page from another project or the current one is ignored, so the selection is not
		// cleared and no event fires.
		if (!Project.Pages.Contains(page) || ReferenceEquals(CurrentPage, page))
			return;

		CurrentPage = page;
		// The selection is cleared before the event so handlers never see ids from the previous
		// page.
		ClearSelection();
		CurrentPageChanged?.Invoke();
	}

	/// <summary>
	/// Re-checks the current page against the pages section after an
	/// external replacement (§12.7 undo of page removal): falls back to the
	/// first page and raises <see cref="CurrentPageChanged"/> when the
	/// current page is no longer present.
	/// </summary>
	public void EnsureCurrentPageValid()
	{
		// Compared by containment, so a page replaced by an equal-but-new instance still counts as
		// present only if Contains says so.
		if (!Project.Pages.Contains(CurrentPage))
		{
			// Falls back to the first page, which again assumes the pages section is not empty.
			CurrentPage = Project.Pages[0];
			ClearSelection();
			CurrentPageChanged?.Invoke();
		}
	}

	/// <summary>
	/// Starts a new document: one standard page, untitled.
	/// </summary>
	/// <returns>The new bundle.</returns>
	public static AppDocument NewStandard()
	{
		// The project name is left empty; the document stays untitled until SaveAs sets FilePath.
		Project project = NewProjectFactory.CreateStandard("", "Page 1");
		return new AppDocument(project, filePath: null, DateTimeOffset.Now);
	}

	/// <summary>
	/// Opens a project file.
	/// </summary>
	/// <param name="path">The file path.</param>
	/// <returns>The bundle.</returns>
	public static AppDocument Open(string path)
	{
		ProjectLoadResult result = ProjectReader.ReadFromFile(path);
		// The manifest's creation time is kept so later saves preserve it.
		return new AppDocument(result.Project, path, result.Manifest.Created);
	}

	/// <summary>
	/// Loads a recovery snapshot as an unnamed document.
	/// </summary>
	/// <param name="snapshotPath">The snapshot path.</param>
	/// <returns>The bundle — <see cref="FilePath"/> stays <see langword="null"/>.</returns>
	public static AppDocument Recover(string snapshotPath)
	{
		ProjectLoadResult result = ProjectReader.ReadFromFile(snapshotPath);
		// FilePath stays null so a plain Save cannot overwrite the snapshot; the user must choose
		// a path.
		return new AppDocument(result.Project, null, result.Manifest.Created);
	}

	/// <summary>
	/// Saves to a path and makes it the document's home.
	/// </summary>
	/// <param name="path">The target path.</param>
	public void SaveAs(string path)
	{
		// FilePath is set only after the save returns, so a failed save leaves the previous path
		// in place.
		AtomicProjectSaver.SaveAtomic(Project, path, AppVersion, Created);
		FilePath = path;
	}

	/// <summary>
	/// Saves to the current path; <see cref="SaveAs"/> comes first.
	/// </summary>
	public void Save()
	{
		if (FilePath is null)
			throw new InvalidOperationException("No file path yet — use SaveAs.");

		// Created, not the current time, is written so the original creation time survives every
		// save.
		AtomicProjectSaver.SaveAtomic(Project, FilePath, AppVersion, Created);
	}

	/// <summary>
	/// Replaces the selection and raises <see cref="SelectionChanged"/>.
	/// </summary>
	/// <param name="ids">The selected ids.</param>
	public void SetSelection(IEnumerable<ElementId> ids)
	{
		// Duplicate ids collapse in the set; SelectionChanged fires even when the contents did not
		// change.
		_selection.Clear();
		foreach (ElementId id in ids)
			_selection.Add(id);

		SelectionChanged?.Invoke();
	}

	/// <summary>
	/// Adds an id to the selection, or removes it when already selected.
	/// </summary>
	/// <param name="id">The element id.</param>
	public void ToggleSelection(ElementId id)
	{
		// Remove returns false when the id was absent, so one lookup decides between removing and
		// adding.
		if (!_selection.Remove(id))
			_selection.Add(id);

		SelectionChanged?.Invoke();
	}

	/// <summary>
	/// Empties the selection.
	/// </summary>
	public void ClearSelection() => SetSelection(Array.Empty<ElementId>());

	/// <summary>
	/// Releases the engines.
	/// </summary>
	public void Dispose()
	{
		XRef.Dispose();
		Nets.Dispose();
	}
}
