/*
 * Exercises the export entry points against the ExportProject fixture or a fresh Board, writing
 * each PDF or CSV into a temporary folder and then reading it back. PDFs are checked by page count
 * through PdfReader or by matching operators in a page's content stream with a regex, and CSVs by
 * comparing their lines. xUnit builds a new instance for each test, so each test gets its own
 * folder, which Dispose deletes.
 */
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Reports;
using Torlalia.Engine.Terminals;
using Torlalia.Export.Csv;
using Torlalia.Export.Pdf;
using Torlalia.Rendering;
using Torlalia.Rendering.Sheet;
using Torlalia.Tests.Engine;

namespace Torlalia.Tests.Export;

/// <summary>The File menu's four export jobs, called as MainWindow calls them, then the branches
/// the exports rest on. The PDF tests need Arial (or its stand-in) in the host's font folder.</summary>
public class ExportJobTests : IDisposable
{
    /// <summary>
    /// The prefix is followed by a random suffix, so parallel test instances never share a folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("torlalia-export-").FullName;

    /// <summary>
    /// Recursive, because the folder still holds the exported files.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string PathOf(string name) => Path.Combine(_folder, name);

    /// <summary>
    /// Opens in Import mode only to read the page count of a finished export.
    /// </summary>
    private static int PageCount(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import).PageCount;

    [Fact]
    public void ExportPdf_DrawsOnePagePerSheet()
    {
        var export = new ExportProject();
        var path = PathOf("project.pdf");

        ProjectPdfExporter.Export(export.Board.Project, export.Board.Project.Pages, path, export.CrossReferences);

        Assert.Equal(2, PageCount(path));
    }

    [Fact]
    public void ExportPdfWithSchedules_AppendsSchedulesAndPlansAfterTheSheets()
    {
        var export = new ExportProject();
        var project = export.Board.Project;
        var path = PathOf("schedules.pdf");
        // Materialised once because the same lists are passed twice to the appendix below.
        var terminalLists = new TerminalListBuilder(project, export.Board.Nets).BuildAll().ToArray();
        var deviceSchedule = new DeviceScheduleBuilder(project).Build();

        // The same terminal lists fill the first and third appendix slots, which the comment below
        // counts as the X1 schedule and the X1 plan.
        ProjectPdfExporter.Export(project, project.Pages, path, export.CrossReferences,
            new ScheduleAppendix(terminalLists, deviceSchedule, terminalLists));

        // Two sheets, then the X1 terminal schedule, the device schedule and the X1 plan.
        using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        Assert.Equal(5, pdf.PageCount);
    }

    [Fact]
    public void TerminalScheduleCsv_WritesOneRowPerTerminal()
    {
        var export = new ExportProject();
        var path = PathOf("terminals.csv");

        var lists = new TerminalListBuilder(export.Board.Project, export.Board.Nets).BuildAll();
        TerminalScheduleCsvWriter.WriteFile(path, lists);

        // Terminal 1 carries the field connection K1:A1 at location /1.1, and terminal 2 has no
        // connections, so only its strip, number, kind and cross-section are filled.
        Assert.Equal(
        [
            "STRIP,TERM,LVL,KIND,mm²,JMP,INTERNAL (PANEL),WIRE No,EXTERNAL (FIELD),WIRE No,LOCATION",
            "X1,1,,FeedThrough,2.5,,,,K1:A1,,/1.1",
            "X1,2,,FeedThrough,2.5,,,,,,",
        ], File.ReadAllLines(path));
    }

    [Fact]
    public void DeviceListCsv_QuotesADescriptionWithACommaAndQuotes()
    {
        var export = new ExportProject();
        var path = PathOf("devices.csv");

        DeviceScheduleCsvWriter.WriteDevicesFile(path, new DeviceScheduleBuilder(export.Board.Project).Build());

        // A description containing quotes and a comma is wrapped in quotes with its inner quotes
        // doubled. The sheet list "1, 2" is quoted too, because it contains a comma.
        Assert.Equal(["TAG,CLASS,DESCRIPTION,SHEETS", "K1,K,\"Pump \"\"P1\"\", main\",\"1, 2\""],
            File.ReadAllLines(path));
    }

    [Fact]
    public void DeviceContactsCsv_ListsEverySlotWithTheSpareOnes()
    {
        var export = new ExportProject();
        var path = PathOf("contacts.csv");

        DeviceScheduleCsvWriter.WriteSlotsFile(path, new DeviceScheduleBuilder(export.Board.Project).Build());

        var lines = File.ReadAllLines(path);
        Assert.Equal("TAG,SLOT,TYPE,USAGE", lines[0]);
        // Only the prefix is checked, so the exact grid reference after "/1." and "/2." is not
        // pinned.
        Assert.StartsWith("K1,A1-A2,Coil,/1.", lines[1]);
        Assert.StartsWith("K1,13-14,AuxNO,/2.", lines[2]);
        // A slot that no sheet uses gets SPARE in place of a location.
        Assert.Equal("K1,21-22,AuxNC,SPARE", lines[3]);
    }

    [Fact]
    public void LongTerminalSchedule_ContinuesOnAnotherPage()
    {
        var board = new Board();
        var strip = board.Run(new AddTerminalStripCommand("X9")).StripId;
        // Sixty terminals overflow a single schedule page.
        for (var number = 1; number <= 60; number++)
            board.Run(new AddTerminalCommand(strip, number.ToString()));
        var path = PathOf("long.pdf");

        var lists = new TerminalListBuilder(board.Project, board.Nets).BuildAll();
        ProjectPdfExporter.Export(board.Project, board.Project.Pages, path, schedules: new ScheduleAppendix(lists));

        // One sheet of the new board plus two schedule pages.
        Assert.Equal(1 + 2, PageCount(path));
    }

    [Fact]
    public void EmptyProject_ExportsItsSheetAndAnEmptyDeviceSchedule()
    {
        var board = new Board();
        var path = PathOf("empty.pdf");
        var terminalLists = new TerminalListBuilder(board.Project, board.Nets).BuildAll().ToArray();

        ProjectPdfExporter.Export(board.Project, board.Project.Pages, path, schedules:
            new ScheduleAppendix(terminalLists, new DeviceScheduleBuilder(board.Project).Build(), terminalLists));

        // The sheet plus the empty device schedule. With no strips there is no terminal schedule
        // or plan page.
        Assert.Equal(2, PageCount(path));
    }

    [Fact]
    public void MiddleRightText_EndsAtItsAnchor_AndMiddleLeftText_StartsThere()
    {
        var page = new PdfDocument().AddPage();
        using (var graphics = XGraphics.FromPdfPage(page))
        {
            var renderer = new PdfSharpRenderer(graphics);
            renderer.DrawText("K1", new Point2D(50, 50), new TextSpec(2.5, TextAnchor.MiddleRight));
            renderer.DrawText("K1", new Point2D(50, 50), new TextSpec(2.5, TextAnchor.MiddleLeft));
        }

        // PDFsharp places the first text absolutely and the second relative to the first.
        var content = System.Text.Encoding.ASCII.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue);
        // Captures the x operand of each Td text move.
        var moves = Regex.Matches(content, @"(-?[\d.]+) -?[\d.]+ Td").Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        var anchor = XUnit.FromMillimeter(50).Point;
        // A right-anchored label must start more than 1 pt left of the anchor, here 50 mm ≈ 141.73
        // pt.
        Assert.True(moves[0] < anchor - 1);
        // The second move is relative to the first, so their sum is where the left-anchored text
        // starts, which is back at the anchor.
        Assert.Equal(anchor, moves[0] + moves[1], 2);
    }

    [Fact]
    public void ExportPdf_TurnsATextElementByItsRotation()
    {
        var board = new Board();
        board.Run(new AddTextCommand(board.Page1, new Point2D(100, 100), "NOTE", 3.5, rotationSteps: 1));
        var path = PathOf("turned.pdf");

        ProjectPdfExporter.Export(board.Project, board.Project.Pages, path);

        using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
        var content = System.Text.Encoding.ASCII.GetString(pdf.Pages[0].Contents.CreateSingleContent().Stream.UnfilteredValue);
        // PDF's y axis points up, so a clockwise quarter turn sends the text's x axis to −y.
        Assert.Matches(@"(?m)^0 -1 1 0 [\d.]+ -?[\d.]+ cm$", content);
    }

    [Fact]
    public void A4PortraitSheet_HoldsItsTitleBlock_AndEveryRowFillsTheBlock()
    {
        var board = new Board();
        var page = board.Project.Pages[0];
        // Keeps the page's grid reference and switches only the size, orientation and template.
        board.Run(new SetPageSetupCommand(page.Id, PageSize.A4, PageOrientation.Portrait, page.GridRef,
            SheetTemplates.A4PortraitDefaultId));

        var template = SheetTemplates.For(page);

        Assert.True(template.Suits(page));
        // The cell widths of every title row must add up to the block width to six decimal places.
        Assert.All(template.TitleRows,
            row => Assert.Equal(template.TitleBlockWidthMm, row.Cells.Sum(cell => cell.WidthMm), 6));
    }
}
