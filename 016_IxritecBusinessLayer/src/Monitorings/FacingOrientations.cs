/*
 * Holds three optional integer dimensions and converts them to and from a colon-separated database
 * string such as "3:2:1". A part that fails to parse stays null, and a null part is written back
 * as empty text, so "3::1" round-trips with Height null.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
   public class FacingOrientations
   {
      public FacingOrientations() { }

      internal FacingOrientations(string dbString)
      {
         if (string.IsNullOrWhiteSpace(dbString) == false)
         {
            // Position 0 is Width, 1 is Height and 2 is Depth, the same order that ToDbString
            // writes.
            string[] split = dbString.Split(':');

            var width = default(int);
            if (int.TryParse(split[0], out width))
            {
               Width = width;
            }

            var height = default(int);
            if (int.TryParse(split[1], out height))
            {
               Height = height;
            }

            var depth = default(int);
            if (int.TryParse(split[2], out depth))
            {
               Depth = depth;
            }
         }
      }

      public int? Width { get; set; }

      public int? Height { get; set; }

      public int? Depth { get; set; }

      internal string ToDbString()
      {
         return $"{Width}:{Height}:{Depth}";
      }
   }
}
