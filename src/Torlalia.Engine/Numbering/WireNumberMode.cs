/*
 * Two wire numbering modes: filling unnumbered wires or renumbering all.
 */
namespace Torlalia.Engine.Numbering;

public enum WireNumberMode
{
    FillUnnumbered,
    RenumberAll
}
