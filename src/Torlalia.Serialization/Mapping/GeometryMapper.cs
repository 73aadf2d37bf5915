/*
 * Converts points and rectangles between core geometry values and their DTOs, copying each
 * coordinate unchanged.
 */
using Torlalia.Core.Geometry;
using Torlalia.Serialization.Dtos;

namespace Torlalia.Serialization.Mapping;

internal static class GeometryMapper
{
    internal static PointDto ToDto(Point2D value) => new(value.X, value.Y);

    internal static Point2D FromDto(PointDto dto) => new(dto.X, dto.Y);

    internal static RectDto ToDto(Rect2D value) => new(value.X, value.Y, value.Width, value.Height);

    /// <summary>
    /// The DTO stores width and height as W and H.
    /// </summary>
    internal static Rect2D FromDto(RectDto dto) => new(dto.X, dto.Y, dto.W, dto.H);
}
