/*
 * An evaluated flag for one of the built-in flag types. Besides the active state and colour kept
 * by its base class, it records which BuiltInProductFlagType produced it, and that type is fixed
 * at construction.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    public class OrderProductBuiltInFlag : OrderProductFlag
    {
        #region Fields

        private readonly BuiltInProductFlagType _type;

        #endregion

        #region Constructors

        /// <summary>
        /// Only code in this assembly can create these flags, because the constructor is internal.
        /// </summary>
        internal OrderProductBuiltInFlag(BuiltInProductFlagType builtInProductFlagType, bool isActive, string color)
            : base(isActive, color)
        {
            this._type = builtInProductFlagType;
        }

        #endregion

        #region Public Properties

        public BuiltInProductFlagType Type
        {
            get
            {
                return this._type;
            }
        }

        #endregion
    }
}
