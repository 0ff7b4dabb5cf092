/*
 * A flag value that pairs the active state and parsed colour from its base with the built-in flag
 * type that produced it. The internal constructor means instances are created only inside this
 * assembly.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
    public class MonitoringProductBuiltInFlag : MonitoringProductFlag
    {
        private readonly BuiltInProductFlagType _type;

        internal MonitoringProductBuiltInFlag(BuiltInProductFlagType builtInProductFlagType, bool isActive, string color) 
            : base(isActive, color)
        {
            _type = builtInProductFlagType;
        }

        #region Properties
        public BuiltInProductFlagType Type
        {
            get
            {
                return _type;
            }
        }
        #endregion
    }
}
