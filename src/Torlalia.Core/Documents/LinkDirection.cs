/*
 * Four directions as enum values: Left, Right, Up and Down.
 */
namespace Torlalia.Core.Documents;

public enum LinkDirection
{
    Left,
    Right,
    Up,
    Down,
}
