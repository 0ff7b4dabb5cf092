/*
 * Supplies the fixed package name of the parent app through a lazily created singleton; the
 * notification manager uses it to build its launch intent.
 */
namespace DalleZo.AndroidServices.Core
{
    public class ParentAppPackageName
    {
        private const string PARENT_APP_PACKAGE = "com.syrinex.re";
        private static ParentAppPackageName _instance;

        private ParentAppPackageName() { }

        public static ParentAppPackageName Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ParentAppPackageName();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the same constant every time; the instance holds no state.
        /// </summary>
        public string Get()
        {
            return PARENT_APP_PACKAGE;
        }
    }
}
