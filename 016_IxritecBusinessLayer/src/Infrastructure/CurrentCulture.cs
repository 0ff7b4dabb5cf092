/*
 * Holds one culture shared through a lazily created singleton, so code can read it with Get,
 * replace it with Set, and go back to the calling thread's current culture with Reset.
 */
using System.Globalization;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class CurrentCulture
    {
        /// <summary>
        /// Captured when the singleton is first built; it does not follow later changes to the
        /// thread culture until Reset runs.
        /// </summary>
        CultureInfo _cultureInfo = CultureInfo.CurrentCulture;
        
        static CurrentCulture _instance;
        public static CurrentCulture Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CurrentCulture();
                }
                return _instance;
            }
        }
        
        public CultureInfo Get()
        {
            return _cultureInfo;
        }

        public void Set(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        public void Reset()
        {
            // Reads CultureInfo.CurrentCulture again at call time, so the thread culture in force
            // now is taken, not the one captured at creation.
            _cultureInfo = CultureInfo.CurrentCulture;
        }
    }
}
