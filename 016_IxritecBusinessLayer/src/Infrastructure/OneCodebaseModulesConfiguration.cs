/*
 * Gives the assembly one shared place to ask which of eleven business modules are enabled. A
 * caller builds nothing itself: it gets Instance and calls Init with an
 * IOneCodebaseModulesConfiguration provider. Each internal flag property then forwards to that
 * provider. Reading any flag before Init has stored a non-null provider throws
 * ArgumentNullException, so Init must run at startup before any module check.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class OneCodebaseModulesConfiguration
    {
        /// <summary>
        /// Set only through Init; it stays null until then, and every flag getter checks it.
        /// </summary>
        private IOneCodebaseModulesConfiguration _oneCodebaseModulesConfiguration;

        /// <summary>
        /// Private, so Instance is the only way to get an object and all callers share the same
        /// provider.
        /// </summary>
        private OneCodebaseModulesConfiguration() { }

        /// <summary>
        /// Can be called again to swap providers; later flag reads use the newest one. Passing null
        /// puts the object back in the state where flags throw.
        /// </summary>
        public void Init(IOneCodebaseModulesConfiguration oneCodebaseModulesConfiguration)
        {
            _oneCodebaseModulesConfiguration = oneCodebaseModulesConfiguration;
        }

        private static OneCodebaseModulesConfiguration _instance;
        /// <summary>
        /// Built on first access with no provider attached, so getting Instance alone does not make
        /// the flags readable.
        /// </summary>
        public static OneCodebaseModulesConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OneCodebaseModulesConfiguration();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each flag is internal, so code outside this assembly can set the provider but cannot
        /// read the flags here. The value is asked of the provider on every read and is not cached
        /// in this class.
        /// </summary>
        internal bool IsProductsModuleEnabled
        {
            get
            {
                // Thrown with no parameter name or message, so the exception does not show which
                // flag was read too early.
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsProductsModuleEnabled;
            }
        }

        internal bool IsExpensesModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsExpensesModuleEnabled;
            }
        }

        internal bool IsBudgetsModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsBudgetsModuleEnabled;
            }
        }

        internal bool IsContactsModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsContactsModuleEnabled;
            }
        }

        internal bool IsCustomersModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsCustomersModuleEnabled;
            }
        }

        internal bool IsMonitoringsModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled;
            }
        }

        internal bool IsCashBoxesModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsCashBoxesModuleEnabled;
            }
        }

        internal bool IsTargetsModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsTargetsModuleEnabled;
            }
        }

        internal bool IsCommitmentsModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsCommitmentsModuleEnabled;
            }
        }

        internal bool IsSalesFolderModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsSalesFolderModuleEnabled;
            }
        }

        /// <summary>
        /// Same pattern as the other flags: check that a provider is present, then return the
        /// provider's own value for the orders module.
        /// </summary>
        internal bool IsOrdersModuleEnabled
        {
            get
            {
                if (_oneCodebaseModulesConfiguration == null) { throw new ArgumentNullException(); }
                return _oneCodebaseModulesConfiguration.IsOrdersModuleEnabled;
            }
        }
    }
}
