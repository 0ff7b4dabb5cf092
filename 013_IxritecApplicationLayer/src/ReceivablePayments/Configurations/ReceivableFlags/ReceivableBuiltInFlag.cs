/*
 * A receivable flag that carries a built-in type instead of text. It is created by the
 * ReceivableFlagsType subclasses, with an active state computed from the open item.
 */
using System;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    public class ReceivableBuiltInFlag:ReceivableFlag
    {
        private readonly BuiltInReceivableFlagType _type;

        internal ReceivableBuiltInFlag(BuiltInReceivableFlagType builtInOpenItemFlagType, bool isActive, string color)
            : base(isActive, color)
        {
            _type = builtInOpenItemFlagType;
        }

        public BuiltInReceivableFlagType Type
        {
            get { return _type; }
        }
    }
}
