/*
 * A flag value that carries a free text label instead of a built-in type. Active state and colour
 * are handled by the base class, and construction is internal to this assembly.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    public class MonitoringProductCustomFlag : MonitoringProductFlag
    {
        private readonly string _text;

        internal MonitoringProductCustomFlag(string text, bool isActive, string color)
            : base(isActive, color)
        {
            _text = text;
        }

        #region Properties
        public string Text
        {
            get
            {
                return _text;
            }
        }
        #endregion
    }
}
