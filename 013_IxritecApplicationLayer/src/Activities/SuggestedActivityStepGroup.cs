using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Grupa krokůypu Suggestion.
    /// </summary>
    public class SuggestedActivityStepGroup : ActivityStepListItem, IActivityStepGroup, ICollapsableActivityStepItem
    {
        private IActivityStepFormatter _activityStepFormatter;
        private readonly CustomerActivity _customerActivity;
        private string _key;

        /// <summary>
        /// Konštruktor triedy SuggestedActivityStepGroup
        /// </summary>
        /// <param name="activityStepFormatter">Instancia služby formatujúce došlé texty od krokov, ktore sa v grupe nachádzajú.</param>
        /// <param name="suggestions">Zoznam krokov, ktoré sú v grupe.</param>
        /// <param name="customerActivity">Vyberaná aktivita pre ktoru posielame grupu</param>
        /// <param name="key">Kľúč grupy. Zjednodusene lokalizácia posktytnutých krokov.</param>
        internal SuggestedActivityStepGroup(IActivityStepFormatter activityStepFormatter, List<SuggestedActivityStep> suggestions, CustomerActivity customerActivity, string key)
        {
            _activityStepFormatter = activityStepFormatter;
            _customerActivity = customerActivity;
            _key = key;
            // The list is passed with its own count as the total, so the presenter treats the
            // group as fully loaded.
            ActivitySteps = new CollectionPresenter<IActivityStep>(suggestions, suggestions.Count);
        }

        /// <summary>
        /// Zobraziť/Nezobraziť popisok nejakého kroku.
        /// </summary>
        public bool ShowLabel => true;

        /// <summary>
        /// Kolekcia krokov zadefinovaná v službe.
        /// </summary>
        public CollectionPresenter<IActivityStep> ActivitySteps { get; private set; }

        /// <summary>
        /// Popisok grupy.
        /// </summary>
        public string Label => _activityStepFormatter.GetSuggestionActivityStepDescription();

        /// <summary>
        /// Typ kroku.
        /// </summary>
        public override ActivityStepListItemType ListItemType => ActivityStepListItemType.Group;

        public bool IsSuggestion => true;

        /// <summary>
        /// The collapsed state is stored per activity and group, so it outlives this instance and
        /// reappears when the group is rebuilt.
        /// </summary>
        public bool IsCollapsed
        {
            get => ActivityStepStateSettings.Instance.GetActivityStepGroupState(_customerActivity, this);
            set => ActivityStepStateSettings.Instance.SaveActivityStepGroupState(_customerActivity, this, value);
        }

        /// <summary>
        /// The key is fixed at construction and is used with the activity to store the collapsed
        /// state.
        /// </summary>
        public string Key => _key;
    }
}
