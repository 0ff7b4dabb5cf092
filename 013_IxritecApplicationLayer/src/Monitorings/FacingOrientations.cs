/*
 * Holds nullable width, height and depth counts; the public constructor leaves them null, while
 * the internal one copies them from the business-layer object.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    public class FacingOrientations
    {
        public FacingOrientations()
        {
        }

        internal FacingOrientations(BusinessLayer.Monitorings.FacingOrientations blFacingOrientations)
        {
            Width = blFacingOrientations.Width;
            Height = blFacingOrientations.Height;
            Depth = blFacingOrientations.Depth;
        }

        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Depth { get; set; }
    }
}
