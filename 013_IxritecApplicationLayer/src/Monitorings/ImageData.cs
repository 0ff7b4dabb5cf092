namespace Ixritec.ApplicationLayer.Monitorings
{
    using System;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Every value except IsCropped is set only in the constructor; IsCropped stays writable after
    /// that.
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
        public PhotoOrientation Orientation { get; private set; }
        public bool IsCropped { get; set; }
    }
}
