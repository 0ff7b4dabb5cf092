namespace Ixritec.ApplicationLayer.Monitorings
{
    using System;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Every value except IsCropped and Orientation is set only in the constructor; those two stay
    /// writable after that, as a changed photo updates them.
    /// </summary>
    internal class ImageData
    {
        public ImageData(Guid id, int x, int y, PhotoOrientation orientation, bool isCropped)
        {
            Id      = id;
            X       = x;
            Y       = y;
            Orientation = orientation;
            IsCropped = isCropped;
        }

        public Guid Id { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public PhotoOrientation Orientation { get; set; }
        public bool IsCropped { get; set; }
    }
}
