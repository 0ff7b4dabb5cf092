using System;
using System.Linq;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableCommitment = Ixritec.BusinessLayer.Budgets.EditableCommitment;
using BudgetSpending = Ixritec.BusinessLayer.Budgets.BudgetSpending;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// This budget is a mapping of the existing budget from the Ixritec.ApplicationLayer, but it has also the information which is
    /// related to campaigns. Such as the TotalSpentAmount and the OriginalTotalSpentAmount. These are campaign related values.
    /// </summary>
    public class CampaignBudget
    {
        /// <summary>
        /// Private so that instances come only through Create, which always runs InitCampaignBudget
        /// and fills the spent amounts before use.
        /// </summary>
        private CampaignBudget(Ixritec.ApplicationLayer.Budgets.Budget budget)
        {
            Budget = budget;
        }

        /// <summary>
        /// This event is raised when the amounts were changed inside this budget and exposed information like
        /// AvailableAmount, and AvailableStatus will potentially change, because of the changes of the amounts.
        /// </summary>
        public event EventHandler AmountsChanged; 

        /// <summary>
        /// The associated budget.
        /// </summary>
        public Ixritec.ApplicationLayer.Budgets.Budget Budget { get; }

        /// <summary>
        /// The still remaining available amount on the budget (Budget.TotalAmount - (TotalSpentAmount - OriginalTotalSpentAmountForOrder))
        /// </summary>
        public decimal AvailableAmount => Budget.TotalAmount + OriginalTotalSpentAmountForOrder - TotalSpentAmount;

        /// <summary>
        /// The status which tells if the budget has still available amount.
        /// </summary>
        public BudgetAvailabilityStatus AvailableStatus
        {
            get
            {
                BudgetAvailabilityStatus availableStatus;

                // Positive is Available, negative depends on Budget.OverspendingAllowed, and
                // exactly zero falls through to ZeroAvailability. Example: TotalAmount 1000,
                // OriginalTotalSpentAmountForOrder 200, TotalSpentAmount 1300 gives
                // AvailableAmount -100, so Overspent.
                if (AvailableAmount > 0)
                {
                    availableStatus = BudgetAvailabilityStatus.Available;
                }
                else if (AvailableAmount < 0)
                {
                    if (Budget.OverspendingAllowed)
                    {
                        availableStatus = BudgetAvailabilityStatus.OverspentWarning;
                    }
                    else
                    {
                        availableStatus = BudgetAvailabilityStatus.OverspentError;
                    }
                }
                else
                {
                    availableStatus = BudgetAvailabilityStatus.ZeroAvailability;
                }

                return availableStatus;
            }
        }

        /// <summary>
        /// The amount which is already spent on the budget which is NOT associated with the current order. <see cref="AmountsChanged"/> event was designed for such
        /// changes on this property. These amounts will change when the order contains OrderItem(s) which are associated with a 
        /// campaign ConditionProductSale (collect amounts from BudgetSpendings).
        /// </summary>
        public decimal? SpentAmount { get; internal set; }

        /// <summary>
        /// The amount which is already spent on the budget, including the Order.
        /// </summary>
        internal decimal TotalSpentAmount { get; set; }

        /// <summary>
        /// The amount which was spent for the original order if this budget belongs to it.
        /// </summary>
        internal decimal OriginalTotalSpentAmountForOrder { get; set; }

        /// <summary>
        /// GetHashCode is not overridden here, so hash-based collections may not group equal
        /// budgets together.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equals = false;

            CampaignBudget other = obj as CampaignBudget;
            if (other != null)
            {
                // Falls back to reference equality when either side has no Budget; otherwise two
                // instances over the same business-layer budget key compare equal.
                equals = base.Equals(obj);
                if (Budget != null && other.Budget != null)
                {
                    equals = Budget.BlBudget.PrimaryKey.Equals(other.Budget.BlBudget.PrimaryKey);
                }
            }

            return equals;
        }

        internal static CampaignBudget Create(Campaign campaign, Ixritec.BusinessLayer.Budgets.Budget budget, OrderDraft orderDraft, EditableCommitment editableCommitment, System.Collections.Generic.List<BudgetSpending> budgetSpendings)
        {
            CampaignBudget campaignBudget = new CampaignBudget(Ixritec.ApplicationLayer.Budgets.Budget.Create(budget));

            InitCampaignBudget(campaignBudget, campaign, orderDraft, budget, editableCommitment, budgetSpendings);

            return campaignBudget;
        }

        internal static void InitCampaignBudget(CampaignBudget campaignBudget, Campaign campaign, OrderDraft orderDraft, 
            Ixritec.BusinessLayer.Budgets.Budget budget, EditableCommitment editableCommitment, System.Collections.Generic.List<BudgetSpending> budgetSpendings)
        {
            // What the original order already spent is added back into AvailableAmount, so
            // re-editing an order does not count its own spending twice.
            campaignBudget.OriginalTotalSpentAmountForOrder = orderDraft != null ? orderDraft.GetOriginalTotalSpentAmount(budget) : 0;
            // Start from stored commitments and spendings, then add in-memory amounts that are not
            // yet stored.
            campaignBudget.TotalSpentAmount = budget.TotalCommitment + budget.TotalSpending;
            // The editable commitment counts only when it targets this same budget key; a null
            // commitment or null budget adds nothing.
            if (editableCommitment?.Budget != null && editableCommitment.Budget.PrimaryKey.Equals(budget.PrimaryKey))
            {
                campaignBudget.TotalSpentAmount += editableCommitment.Amount;
            }

            // Every spending on this budget counts toward the total, whatever campaign it belongs
            // to. Example: spendings 50 and 30 on this key add 80.
            campaignBudget.TotalSpentAmount +=
                budgetSpendings.Where(x => x.Budget.PrimaryKey.Equals(budget.PrimaryKey)).Sum(x => x.Amount);

            // Set to zero before the loop, since adding to a null nullable would stay null.
            campaignBudget.SpentAmount = 0;
        
            foreach (BudgetSpending budgetSpending in budgetSpendings.Where(x => x.Budget.PrimaryKey.Equals(budget.PrimaryKey)))
            {
                // Only condition-sale-product items of this campaign count here. The cast is
                // reached only after the type check passes, because && short-circuits.
                campaignBudget.SpentAmount += budgetSpending.AmountPerEditableOrderItem
                    .Where(x =>
                        x.Key.Type.Type == OrderItemTypeType.CampaignProduct &&
                        ((OrderCampaignItemType) x.Key.Type).Campaign.CampaignInternalId == campaign.BlCampaign.CampaignInternalId)
                    .Sum(x => x.Value);
            }
        }

        internal void RaiseAmountsChangedEvent()
        {
            // Copied to a local so a handler removed between the null check and the posted call is
            // still invoked safely.
            EventHandler amountsChanged = AmountsChanged;
            if (amountsChanged != null)
            {
                // Handlers run on the UI context, not on the thread that raised the change.
                ApplicationSessionContext.Instance.PostInUiContext(() => amountsChanged(this, EventArgs.Empty));
            }
        }
    }
}
