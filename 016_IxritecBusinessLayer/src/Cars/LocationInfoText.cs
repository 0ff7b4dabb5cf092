/*
 * Wraps a free-text location, reported as LocationInfoType.Text.
 */
namespace Ixritec.BusinessLayer.Cars
{
    public class LocationInfoText : ILocationInfo
    {
	    public LocationInfoText(string text)
	    {
		    Text = text;
	    }

		public LocationInfoType Type => LocationInfoType.Text;

        public string Text { get; }
    }
}
