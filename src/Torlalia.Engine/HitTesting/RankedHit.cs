namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;

/// <summary>
/// A hit produced by an element hit tester, paired with the position its
/// element holds in the page draw order — SPEC §42.
/// </summary>
/// <param name="Hit">The raw hit a tester runner produced.</param>
/// <param name="DrawIndex">
/// The candidate's index in the page draw order
/// (<see cref="Torlalia.Core.Documents.Page.Elements"/>) — larger draws on
/// top, so it is the runner's MRU tie-break. <c>-1</c> if the id is
/// somehow absent from the page (a stale registry entry).
/// </param>
public readonly record struct RankedHit(HitResult Hit, int DrawIndex);
