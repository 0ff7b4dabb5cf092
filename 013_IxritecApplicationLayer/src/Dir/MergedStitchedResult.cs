/*
 * Mutable value type holding merged data, the stitched photo's height and width, and an error
 * text.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    public struct MergedStitchedResult
    {
        public int StitchedPhotoHeight { get; set; }

        public int StitchedPhotoWidth { get; set; }

        public string MergedData { get; set; }

        public string Error { get; set; }

    }
}
