/*
 * Reads line style and fill from any primitive without the caller matching on the concrete record
 * type; unlisted types fall back to solid and unfilled.
 */
namespace Torlalia.Core.Symbols
{
    public static class GraphicPrimitiveExtensions
    {
        /// <summary>
        /// TextPrimitive has no Style, so it reports LineStyle.Solid, as does any other type not
        /// listed.
        /// </summary>
        public static LineStyle StyleOf(this GraphicPrimitive primitive) => primitive switch
        {
            LinePrimitive l => l.Style,
            RectPrimitive rct => rct.Style,
            CirclePrimitive c =>  c.Style,
            ArcPrimitive arc => arc.Style,
            PolylinePrimitive pp => pp.Style,
            _ => LineStyle.Solid
        };

        /// <summary>
        /// LinePrimitive and TextPrimitive are not matched here, so they report false along with
        /// any other unlisted type.
        /// </summary>
        public static bool IsFilled(this GraphicPrimitive primitive) => primitive switch
        {
            RectPrimitive rct => rct.Fill,
            CirclePrimitive c => c.Fill,
            ArcPrimitive arc => arc.Fill,
            PolylinePrimitive pp => pp.Fill,
            _ => false
        };
    }
}
