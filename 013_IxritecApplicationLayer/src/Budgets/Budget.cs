/*
 * Wraps a business-layer budget and derives display figures from three stored totals: TotalAmount,
 * TotalSpending and TotalCommitment. Spending is split into the part that fits in the total
 * (SpentAmount) and the overrun (SpentOverBudgetAmount). Commitment is split the same way but only
 * fills the room that spending leaves, so for a positive TotalCommitment, CommitedAmount and
 * CommitedOverBudgetAmount add up to it. Validity and ideal-spending figures compare ValidFrom and
 * ValidTill with today's date from CurrentDateTime.Instance, ignoring time of day. Instances come
 * only from Create, which also fills the codelist values, sales team and product flag of the base
 * BudgetData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Territories;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class Budget : BudgetData
    {
        #region [Members]

        /// <summary>
        /// Also handed to the base class; every total below is read from it on each get.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Budgets.Budget _budget;

        #endregion
        #region [Properties]

        public BudgetValidityStatus ValidityStatus
        {
            get
            {
                var retVal = BudgetValidityStatus.Valid;

                // The start date is checked first and returns at once, so a budget that has not
                // started is NotValidYet even if its end date has passed too.
                if (ValidFrom != null)
                {
                    if (ValidFrom.Value.Date > CurrentDateTime.Instance.Get().Date)
                    {
                        retVal = BudgetValidityStatus.NotValidYet;
                        return retVal;
                    }
                }

                // The end date is inclusive: a budget whose ValidTill is today is still Valid, and
                // it becomes NoLongerValid only from the next day. A missing date leaves that side
                // open.
                if (ValidTill != null)
                {
                    if (ValidTill.Value.Date < CurrentDateTime.Instance.Get().Date)
                    {
                        retVal = BudgetValidityStatus.NoLongerValid;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Označuje stav čerpania rozpočtu vyjadrený v slovnej reprezentácii.
        /// </summary>
        public BudgetStatus BudgetStatus
        {
            get
            {
                var retVal = BudgetStatus.Available;

                // Overspending takes precedence, so a budget that is both overspent and
                // over-committed reports Overspent.
                if (SpentOverBudgetAmount > 0)
                {
                    retVal = Budgets.BudgetStatus.Overspent;
                }
                else if (CommitedOverBudgetAmount > 0)
                {
                    retVal = Budgets.BudgetStatus.CommittedOver;
                }
                else
                {
                    retVal = Budgets.BudgetStatus.Available;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Vyčerpaná čiastka zo strany rozpočtu. Za vyčerpanú čiastku sa považuje taká čiastka potvrdených objednávok, ktorá nie je vyššia ako celková čiastka rozpočtu.
        /// <remarks>Čiastky presahujúce hodnotu celkovej sumy rozpočtu patria do sumy sPresiahnutý rozpočet.</remarks>
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SpentAmount
        {
            get
            {
                // Capped at the total: with TotalAmount 1000, spending 1200 gives 1000 and
                // spending 600 gives 600.
                return TotalSpending.CompareTo(TotalAmount) < 0 ? TotalSpending : TotalAmount;
            }
        }

        /// <summary>
        /// Predstavuje sumu presiahnutého rozpočtu na základe potvrdených objednávok
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SpentOverBudgetAmount
        {
            get
            {
                // Only the part of spending above the total, else 0: total 1000 and spending 1200
                // give 200.
                return TotalSpending.CompareTo(TotalAmount) == 1 ? TotalSpending - TotalAmount : 0;
            }
        }

        /// <summary>
        /// Dostupná čiastka rozpočtu vypočítaná na základe načítaných hodnôt pre rozpočet z DB.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal AvailableAmount
        {
            get
            {
                // Commitment reserves budget just as spending does, and a negative result is
                // clamped to 0: total 1000, spending 600 and commitment 500 give -100, which is
                // returned as 0.
                var amount = TotalAmount - (TotalSpending + TotalCommitment);

                amount = Math.Max(0, amount);

                return amount;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal CommitedAmount
        {
            get
            {
                var retVal = 0m;

                // Commitment counts only up to the room left after spending. It is 0 when
                // commitment is not positive or spending already exceeds the total: total 1000,
                // spending 600 and commitment 500 leave room for 400, so 400 is returned.
                if (TotalCommitment.CompareTo(0) == 1)
                {
                    if (TotalSpending.CompareTo(TotalAmount) != 1)
                    {
                        var difference = TotalAmount - TotalSpending;

                        retVal = TotalCommitment.CompareTo(difference) == 1 ? difference : TotalCommitment;
                    }
                }

                return retVal;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal CommitedOverBudgetAmount
        {
            get
            {
                var retVal = 0m;

                // Non-zero only when spending plus commitment exceeds the total. If spending alone
                // exceeds it, all of the commitment is over; otherwise only the part beyond the
                // remaining room. Total 1000, spending 600 and commitment 500 give 100; spending
                // 1200 with commitment 300 gives 300.
                if (this.IsBudgetOverSpendAndCommited())
                {
                    if (TotalCommitment.CompareTo(0) == 1)
                    {
                        if (TotalSpending.CompareTo(TotalAmount) == 1)
                        {
                            retVal = TotalCommitment;
                        }
                        else
                        {
                            var difference = TotalAmount - TotalSpending;

                            retVal = TotalCommitment - difference;
                        }
                    }
                }

                return retVal;
            }
        }

        public uint? ValidityDaysLeft
        {
            get
            {
                uint? retVal = null;

                if (ValidTill != null)
                {
                    // Counts both today and the last day, so ValidTill tomorrow gives 2 and today
                    // gives 1. The result is null when there is no end date or it has passed,
                    // which keeps a negative day count away from the uint cast.
                    if (ValidTill.Value.Date >= CurrentDateTime.Instance.Get().Date)
                        retVal = (uint)ValidTill.Value.Date.Subtract(CurrentDateTime.Instance.Get().Date).Days + 1;
                }

                return retVal;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal PercentageSpending
        {
            get
            {
                var retVal = 0m;

                // Spending and commitment together as a share of the total, scaled to 100 and able
                // to exceed it: 1000/600/500 gives 110. A total of 0 or less returns 0 instead of
                // dividing.
                if (TotalAmount > 0)
                {
                    retVal = (TotalSpending + TotalCommitment) / TotalAmount * 100;
                }

                return retVal;
            }
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalAmount
        {
            get
            {
                return _budget.TotalAmount;
            }
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalCommitment
        {
            get
            {
                return _budget.TotalCommitment;
            }
        }

        /// <summary>
        /// Vyjadruje usporiadané množstvo (platné a evidenované) objednavok patriacich do rozpočtu
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalSpending
        {
            get
            {
                return _budget.TotalSpending;
            }
        }

        /// <title>Id príslušného územia</title>
        public int TerritoryInternalId
        {
            // The territory id comes from the business budget's composite primary key.
            get { return _budget.PrimaryKey.TerritoryInternalId; }
        }
        #endregion

        #region [Binding properties]
        /// <summary>
        /// Returns the typed field directly and hides the casting BlBudget of the base class, so
        /// the member that runs depends on the static type of the reference.
        /// </summary>
        internal Ixritec.BusinessLayer.Budgets.Budget BlBudget
        {
            get { return _budget; }
        }
        #endregion
        #region [Ctors]

        #endregion
        #region [Public methods]

        /// <summary>
        /// Vypočíta percentuálnu spotrebu aktuálneho rozpočtu na základe idelného nastavenia jeho prerozpočítania podľa dostupných čiastok a dátumov spoteby.
        /// </summary>
        /// <returns>Percentuálna spotreba aktuálného rozpočtu. Null ak chýba definícia časového obdobia rozpočtu</returns>
        public decimal? CalculatePercentageIdealBudgetSpending()
        {
            // The result is null unless both dates are set, and 0 before the period starts. After
            // the period the time factor is dropped, leaving TotalAmount over TotalAmount plus
            // both overruns.
            decimal? retVal = null;

            if (ValidFrom != null)
            {
                if (ValidTill != null)
                {
                    if (CurrentDateTime.Instance.Get().Date < ValidFrom)
                        retVal = 0.0m;
                    else if (CurrentDateTime.Instance.Get().Date >= ValidFrom &&
                             CurrentDateTime.Instance.Get().Date <= ValidTill)
                    {
                        // Amounts inside the budget: with total 1000, spending 600 and commitment
                        // 500 this is 400 + 600 + 0 = 1000. The overruns then raise the ideal sum
                        // to 1100.
                        var actualSpentAmountOfBudget = CommitedAmount + SpentAmount + AvailableAmount;

                        var idealSpentSumOfBudget = actualSpentAmountOfBudget + SpentOverBudgetAmount +
                                                    CommitedOverBudgetAmount;

                        // Both day counts are inclusive. For a period from the 1st to the 10th, on
                        // the 3rd the result is 1000/1100 * 3/10 ≈ 0.27, a fraction that is not
                        // scaled to 100.
                        var botherSide = (decimal)
                            ValidTill.Value.Date.Subtract(ValidFrom.Value.Date).Days + 1;

                        var topSide = (decimal)
                            CurrentDateTime.Instance.Get().Date.Subtract(ValidFrom.Value.Date).Days + 1;

                        // If the total and both overruns are all zero, nothing is over budget and
                        // the ratio counts as 1.
                        retVal = (idealSpentSumOfBudget == 0 ? 1m : actualSpentAmountOfBudget/idealSpentSumOfBudget)*
                                 (topSide/botherSide);
                    }
                    else
                        retVal = (TotalAmount + SpentOverBudgetAmount + CommitedOverBudgetAmount) == 0
                            ? 1m
                            : TotalAmount / (TotalAmount + SpentOverBudgetAmount + CommitedOverBudgetAmount);
                }
            }

            return retVal;
        }

        public bool IsBudgetOverspend()
        {
            return SpentOverBudgetAmount > 0;
        }

        public bool IsBudgetOvercommited()
        {
            return CommitedOverBudgetAmount > 0;
        }

        /// <summary>
        /// Matches any Budget or BudgetData with the same BudgetInternalId, so a Budget and plain
        /// data for the same record are equal. Null or unrelated objects give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var retVal = false;

            var budget = obj as Budget;
            var budgetData = obj as BudgetData;

            if (budget != null && budget._budget.BudgetInternalId == _budget.BudgetInternalId)
            {
                retVal = true;
            }
            else if (budgetData != null && this._budget.BudgetInternalId == budgetData.BudgetInternalId)
            {
                retVal = true;
            }

            return retVal;
        }

        public async Task<Territory> GetTerritoryAsync()
        {
            Territory retVal = null;

            // The business-layer Territory is read inside the delegate passed to
            // CustomTaskScheduler.Schedule. retVal is set in that closure and returned after the
            // await; it stays null when there is no territory.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_budget.Territory != null)
                {
                    retVal = new Territory(this._budget.Territory);
                }
            });

            return retVal;
        }

        #endregion
        #region [Private methods]

        #endregion

        /// <summary>
        /// The initializer runs after the private constructor and uses the protected base setters.
        /// Each codelist value and the sales team are wrapped only when present, and
        /// IsAssignedToProduct is true when a product group or category is set.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static Budget Create(BusinessLayer.Budgets.Budget budget)
        {
            return new Budget(budget)
            {
                Codelist1Value = budget.Codelist1Value == null ? null : new CodelistItem(budget.Codelist1Value),
                Codelist2Value = budget.Codelist2Value == null ? null : new CodelistItem(budget.Codelist2Value),
                Codelist3Value = budget.Codelist3Value == null ? null : new CodelistItem(budget.Codelist3Value),
                Codelist4Value = budget.Codelist4Value == null ? null : new CodelistItem(budget.Codelist4Value),
                Codelist5Value = budget.Codelist5Value == null ? null : new CodelistItem(budget.Codelist5Value),
                Codelist6Value = budget.Codelist6Value == null ? null : new CodelistItem(budget.Codelist6Value),
                SalesTeam = budget.SalesTeam == null ? null : new SalesTeam(budget.SalesTeam),
                IsAssignedToProduct = budget.ProductGroup != null || budget.ProductCategory != null
            };
        }

        /// <summary>
        /// Private, so Create is the only way to build an instance; the base class is backed by the
        /// same business object.
        /// </summary>
        private Budget(BusinessLayer.Budgets.Budget budget)
            : base(budget)
        {
            this._budget = budget;
        }

        private bool IsBudgetOverSpendAndCommited()
        {
            // True when spending and commitment together exceed the total; this gates
            // CommitedOverBudgetAmount.
            return (TotalSpending + TotalCommitment).CompareTo(TotalAmount) == 1;
        }
    }
}
