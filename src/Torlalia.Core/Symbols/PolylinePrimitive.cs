/*
 * Describes a chain of points as a record whose equality compares the point lists element by
 * element, not by list reference as default record equality would.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Core.Symbols
{
    public sealed record PolylinePrimitive(IReadOnlyList<Torlalia.Core.Geometry.Point2D> Points, double WeightMm, LineStyle Style = LineStyle.Solid, bool Fill = false) : GraphicPrimitive(WeightMm)
    {
        /// <summary>
        /// Two polylines holding different list instances with the same points in the same order
        /// count as equal.
        /// </summary>
        public bool Equals(PolylinePrimitive? other) =>
            other is not null && WeightMm == other.WeightMm && Style == other.Style && Fill == other.Fill && Points.SequenceEqual(other.Points);

        /// <summary>
        /// Hashes the same fields that Equals compares, each point in order, so equal polylines
        /// always get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(WeightMm);
            hash.Add(Style);
            hash.Add(Fill);
            foreach (var p in Points)
            {
                hash.Add(p);
            }
            return hash.ToHashCode();
        }
    }
}
