/*
 * Application-layer wrapper around a business-layer text location, exposing its text and a fixed
 * Text type.
 */
using Ixritec.BusinessLayer.Cars;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class TextLocationInfo : ILocationInfo
    {
        private readonly LocationInfoText _locationInfoText;

        public TextLocationInfo(string text)
        {
            _locationInfoText = new LocationInfoText(text);
        }

        /// <summary>
        /// Wraps an existing business-layer object without copying it, as used when a location is
        /// read back from a drivers log.
        /// </summary>
        internal TextLocationInfo(LocationInfoText locationInfoText)
        {
            _locationInfoText = locationInfoText;
        }


        public LocationInfoType Type
        {
            get { return LocationInfoType.Text; }
        }

        public string Text
        {
            get { return _locationInfoText.Text; }
        }


        internal LocationInfoText BlLocationInfoText
        {
            get { return _locationInfoText; }
        }
    }
}
