/*
 * Holds one question cell from a product row: its position (1 for the first cell after the product
 * id), the recognized text and its bounding rectangle.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class ImportQuestionAnalysisResult
    {
        internal ImportQuestionAnalysisResult(int position, string value, BoundingRegions boundingRegions)
        {
            Position = position;
            Value = value;
            BoundingRegions = boundingRegions;
        }

        internal int Position { get; private set; }

        internal string Value { get; private set; }

        internal BoundingRegions BoundingRegions { get; private set; }
    }
}
