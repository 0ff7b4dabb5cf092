namespace Ixritec.ApplicationLayer.Budgets
{
    /// <summary>
    /// Predstavuje jednu jednotku rozpočtu, na ktorý sa získala špecifická informácia, ktorá podá ucelêný obraz pre samostatné podrobné rozbalenie rozpočtu.
    /// </summary>
    public class BudgetSpending
    {
        /// <summary>
        /// Snapshot of one budget's share of a spending evaluation; values are fixed by the factory
        /// and can only be changed internally.
        /// </summary>
        private decimal _overSpend;
        private decimal _amount;
        private Budget _budget;
        private bool _notAllowedSpendBySecondaryTerritoryUser;

        private BudgetSpending()
        {
            
        }

        /// <summary>
        /// Predstavuje sumu presiahnutého rozpočtu na základe potvrdených objednávok 
        /// </summary>
        public decimal OverSpend
        {
            get { return this._overSpend; }
            internal set { _overSpend = value; }
        }

        /// <summary>
        /// Celková čiastka potvrdených objednávok zo strany používateľa - bez ohľadu na celkovú výšku rozpočtu.
        /// </summary>
        public decimal Amount
        {
            get { return this._amount; }
            internal set { _amount = value; }
        }

        public Budget Budget
        {
            get { return _budget; }
        }

        /// <summary>
        /// Set by the factory from the caller's flag; this class does not derive it.
        /// </summary>
        public bool NotAllowedSpendBySecondaryTerritoryUser
        {
            get { return _notAllowedSpendBySecondaryTerritoryUser; }
        }

        internal static BudgetSpending Create(Budget budget, decimal amount, decimal overSpend, bool notAllowedSpendBySecondaryTerritoryUser)
        {
            return new BudgetSpending()
            {
                _overSpend = overSpend,
                _amount = amount,
                _budget = budget,
                _notAllowedSpendBySecondaryTerritoryUser = notAllowedSpendBySecondaryTerritoryUser
            };
        }
    }
}
