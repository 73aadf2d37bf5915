using System;
using System.Collections.Generic;
using Torlalia.Export.Pdf.Schedules;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>
/// The dimensions the terminal-strip plan is drawn to. They are kept in one place so the drawing and
/// the page measure agree on the height a strip takes.
/// </summary>
internal static class TerminalPlanLayout
{
    /// <summary>One terminal block's pitch along the DIN rail, which is also its width.</summary>
    public const double TerminalPitchMm = 8;

    /// <summary>The height of a single-level block's body.</summary>
    public const double BoxHeightMm = 10;

    /// <summary>The height of one tier of a stacked block.</summary>
    public const double TierHeightMm = 6;

    /// <summary>The width of the lane a stack's tier comb sits in.</summary>
    public const double TierCombLaneMm = 1.6;

    /// <summary>The width a tag takes to the left of the rail.</summary>
    public const double TagGutterMm = 14;

    /// <summary>The band that holds a run's name and standard, above its blocks.</summary>
    public const double RunCaptionBandMm = 5;

    /// <summary>The band that holds a block's connection texts.</summary>
    public const double ConnectionBandMm = 28;

    /// <summary>The band that holds a block's conductor.</summary>
    public const double WireBandMm = 12;

    /// <summary>The bridge band between the wire band and a block's top.</summary>
    public const double BridgeBandMm = 3;

    /// <summary>The band below a block's box that holds the run's kind mark.</summary>
    public const double KindBandMm = 4;

    /// <summary>The band that holds the conductor size.</summary>
    public const double CsaBandMm = 4;

    /// <summary>The gap between two rows of a wrapped strip.</summary>
    public const double RowGapMm = 12;

    /// <summary>The height of the caption text on the strip.</summary>
    public const double TextCaptionMm = 2.5;

    /// <summary>The height of a block number.</summary>
    public const double TextNumberMm = 2.5;

    /// <summary>The height of a stack's level number.</summary>
    public const double TextTierNumberMm = TextCaptionMm - 0.5;

    /// <summary>The height of the words read up the rail beside a block.</summary>
    public const double TextSideMm = 1.8;

    /// <summary>One lane's advance in a block's side words.</summary>
    public const double SideLinePitchMm = 2.6;

    /// <summary>One lane's advance within a stacked block's side text.</summary>
    public const double StackedSideLanePitchMm = 2.2;

    /// <summary>The clear kept between a block's side lines.</summary>
    public const double SideLineClearMm = 2;

    /// <summary>The side text's clear from the block beside it.</summary>
    public const double SideTextPaddingMm = 1;

    /// <summary>The padding inside a block's box.</summary>
    public const double BoxPaddingMm = 1;

    /// <summary>The inset of a run's tags.</summary>
    public const double TagPaddingMm = 1.5;

    /// <summary>The terminal's own mark inset inside its pitch.</summary>
    public const double MarkInsetMm = 0.8;

    /// <summary>The inline fuse mark's body width.</summary>
    public const double FuseBodyWidthMm = 4;

    /// <summary>The inline fuse mark's lead length at each end.</summary>
    public const double FuseLeadMm = 6;

    /// <summary>The width of a link's single blade.</summary>
    public const double BladeWidthMm = 4.4;

    /// <summary>The inset of a tier comb's teeth.</summary>
    public const double TierCombToothInsetMm = 0.2;

    /// <summary>The free gutter kept beside a level link bar.</summary>
    public const double LevelLinkGutterMm = 1.4;

    /// <summary>How far a level link's bars reach past the block's wall.</summary>
    public const double LevelLinkTickMm = 1;

    /// <summary>The band the legend is set in.</summary>
    public const double LegendBandMm = 5;

    /// <summary>
    /// The chevron marks are sized here, next to the other strip dimensions, so every drawing of
    /// them shares one size.
    /// </summary>
    public const double ChevronWidthMm = 1.8;

    public const double ChevronHeightMm = 3;

    public const double ChevronPitchMm = 1.4;

    /// <summary>
    /// Line weights are in millimetres, the same unit as every other dimension in this class.
    /// </summary>
    public const double RailWeightMm = 0.5;

    public const double DividerWeightMm = 0.25;

    public const double BridgeWeightMm = 0.35;

    /// <summary>
    /// The plan uses the schedule sheet's table frame, so a plan page and a schedule page share
    /// margins.
    /// </summary>
    public static double PlanLeftMm(ScheduleLayout sheet) => sheet.TableLeftMm;

    public static double PlanWidthMm(ScheduleLayout sheet) => sheet.TableWidthMm;

    public static double PlanTopMm(ScheduleLayout sheet) => sheet.TableTopMm;

    public static double PlanBottomLimitMm(ScheduleLayout sheet) => sheet.TableBottomLimitMm;

    /// <summary>The height of a block's stack: one tier per level, or a plain box for a single level.</summary>
    public static double StackHeightMm(int levels) => levels > 1 ? levels * TierHeightMm : BoxHeightMm;

    /// <summary>The full height of one run, from its caption band to its external connection band.</summary>
    public static double RowHeightMm(int levels) =>
        RunCaptionBandMm + ConnectionBandMm + WireBandMm + BridgeBandMm + StackHeightMm(levels) +
        KindBandMm + CsaBandMm + WireBandMm + ConnectionBandMm;

    /// <summary>The top of the internal connection band, below the run caption band.</summary>
    public static double InternalConnectionTopMm => RunCaptionBandMm;

    /// <summary>The top of the internal wire band, below the internal connection band.</summary>
    public static double InternalWireTopMm => InternalConnectionTopMm + ConnectionBandMm;

    /// <summary>The top of the bridge band, below the internal wire band.</summary>
    public static double BridgeTopMm => InternalWireTopMm + WireBandMm;

    /// <summary>The top of a block's box.</summary>
    public static double BoxTopMm => BridgeTopMm + BridgeBandMm;

    /// <summary>
    /// For a single level this is BoxTopMm + 10; for three levels it is BoxTopMm + 18.
    /// </summary>
    public static double BoxBottomMm(int levels) => BoxTopMm + StackHeightMm(levels);

    /// <summary>
    /// One level's band within a stack: level 1 the lowest.
    /// </summary>
    public static double TierTopMm(int levels, int level) => BoxTopMm + (levels - level) * TierHeightMm;

    /// <summary>
    /// The vertical middle of a tier's number.
    /// </summary>
    public static double TierNumberMiddleMm(int levels, int level) =>
        TierTopMm(levels, level) + TierCombLaneMm + StackedSideLanePitchMm;

    /// <summary>
    /// The horizontal centre of a tier's number, measured from the block's left wall.
    /// </summary>
    public static double TierNumberCentreMm(double blockLeftMm) => blockLeftMm + LevelLinkGutterMm + 3.3;

    /// <summary>
    /// The horizontal centre of a level link, measured from the block's left wall.
    /// </summary>
    public static double LevelLinkCentreMm(double blockLeftMm) =>
        blockLeftMm + LevelLinkGutterMm / 2;

    /// <summary>
    /// The kind band starts right at the box's bottom, so a taller stack pushes every band below it
    /// down.
    /// </summary>
    public static double KindTopMm(int levels) => BoxBottomMm(levels);
    public static double CsaTopMm(int levels) => KindTopMm(levels) + KindBandMm;

    public static double ExternalWireTopMm(int levels) => CsaTopMm(levels) + CsaBandMm;

    public static double ExternalConnectionTopMm(int levels) => ExternalWireTopMm(levels) + WireBandMm;

    /// <summary>
    /// The left end of the rail the blocks stand on, past the tag gutter.
    /// </summary>
    public static double RailLeftMm(ScheduleLayout sheet) => PlanLeftMm(sheet) + TagGutterMm;

    /// <summary>The rail's usable width.</summary>
    public static double RailWidthMm(ScheduleLayout sheet) => PlanWidthMm(sheet) - 2 * TagGutterMm;

    /// <summary>How many blocks fit along the rail in one row — at least 1.</summary>
    public static int BlocksPerRow(ScheduleLayout sheet) => Math.Max(1, (int)(RailWidthMm(sheet) / TerminalPitchMm));

    /// <summary>
    /// The space a page reserves for the legend: only strips with multi-level blocks carry one.
    /// </summary>
    public static double LegendSpaceMm(int levels) => levels > 1 ? 9 : 0;

    /// <summary>How many rows one page carries, its legend and all.</summary>
    public static int RowsPerPage(ScheduleLayout sheet, int levels) =>
        Math.Max(1, (int)((PlanBottomLimitMm(sheet) - PlanTopMm(sheet) - LegendSpaceMm(levels) + RowGapMm) /
            (RowHeightMm(levels) + RowGapMm)));

    /// <summary>How many blocks one page carries, the rail's width and the page's height both.</summary>
    public static int BlocksPerPage(ScheduleLayout sheet, int levels) =>
        BlocksPerRow(sheet) * RowsPerPage(sheet, levels);

    /// <summary>
    /// The most side lines a block is laid out for.
    /// </summary>
    public static int MaxSideLines => 2;

    /// <summary>One run's own top on its page.</summary>
    public static double RowTopMm(ScheduleLayout sheet, int rowOnPage, int levels) =>
        PlanTopMm(sheet) + rowOnPage * (RowHeightMm(levels) + RowGapMm);

    /// <summary>One block's left edge along the rail, on its own row.</summary>
    public static double BlockLeftMm(ScheduleLayout sheet, int indexInRun) =>
        RailLeftMm(sheet) + indexInRun * TerminalPitchMm;

    /// <summary>
    /// Index 0 centres at RailLeftMm + 4, and each later block is one 8 mm pitch further along.
    /// </summary>
    public static double BlockCentreMm(ScheduleLayout sheet, int indexInRun) =>
        BlockLeftMm(sheet, indexInRun) + TerminalPitchMm / 2;

    /// <summary>How many rows a run of blocks wraps into.</summary>
    public static int RowsFor(ScheduleLayout sheet, int blocks) =>
        (blocks + BlocksPerRow(sheet) - 1) / BlocksPerRow(sheet);

    /// <summary>The height the strip uses, its legend space included.</summary>
    public static double UsedHeightMm(ScheduleLayout sheet, int blocks, int levels) =>
        blocks == 0 ? LegendBandMm : RowsFor(sheet, blocks) *
        (RowHeightMm(levels) + RowGapMm) - RowGapMm + LegendSpaceMm(levels);

    /// <summary>
    /// With no blocks this is PlanTopMm + LegendBandMm, so an empty strip still leaves room for a
    /// legend line.
    /// </summary>
    public static double ContentBottomMm(ScheduleLayout sheet, int blocks, int levels) =>
        PlanTopMm(sheet) + UsedHeightMm(sheet, blocks, levels);

    /// <summary>The legend's own top, at the foot of the used height.</summary>
    public static double LegendTopMm(ScheduleLayout sheet, int blocks, int levels) =>
        ContentBottomMm(sheet, blocks, levels) - LegendBandMm;

    /// <summary>
    /// An earth bar's face widths, the widest first.
    /// </summary>
    public static IReadOnlyList<double> EarthBarWidthsMm { get; } = [4.4, 2.8, 1.2];
}
