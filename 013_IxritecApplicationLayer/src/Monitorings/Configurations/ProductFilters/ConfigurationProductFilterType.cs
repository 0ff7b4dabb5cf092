/*
 * Holds the registry of product filter types used by monitoring configuration. The static
 * constructor creates one instance of each of the twenty concrete types and adds it to the
 * PossibleInstances collection inherited from NamedInstance; Instances and Parse read that
 * collection. Each type is known by the name it passes to the protected constructor. Each one
 * turns a filter parameter, customer, sales team and question set into editable or historical
 * product filters. C# runs the static constructor before Instances or Parse is first used, so
 * lookups see every registered type.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    abstract class ConfigurationProductFilterType : NamedInstance<ConfigurationProductFilterType>
    {
        /// <summary>
        /// One static field per concrete type. Each is assigned once in the static constructor and
        /// then added to PossibleInstances.
        /// </summary>
        static readonly CategoryHierarchyProductFilterType CategoryHierarchyProductFilterType;
        static readonly BrandHierarchyProductFilterType BrandHierarchyProductFilterType;
        static readonly Codelist1ProductFilterType Codelist1ProductFilterType;
        static readonly Codelist2ProductFilterType Codelist2ProductFilterType;
        static readonly Codelist3ProductFilterType Codelist3ProductFilterType;
        static readonly Codelist4ProductFilterType Codelist4ProductFilterType;
        static readonly Codelist5ProductFilterType Codelist5ProductFilterType;
        static readonly Codelist6ProductFilterType Codelist6ProductFilterType;
        static readonly Codelist7ProductFilterType Codelist7ProductFilterType;
        static readonly Codelist8ProductFilterType Codelist8ProductFilterType;
        static readonly Codelist9ProductFilterType Codelist9ProductFilterType;
        static readonly Codelist10ProductFilterType Codelist10ProductFilterType;
        static readonly Codelist11ProductFilterType Codelist11ProductFilterType;
        static readonly Codelist12ProductFilterType Codelist12ProductFilterType;
        static readonly ListingProductFilterType ListingProductFilterType;
        static readonly CampaignProductFilterType CampaignProductFilterType;
        static readonly PowerProductFilterType PowerProductFilterType;
        static readonly NewProductProductFilterType NewProductProductFilterType;
        static readonly HighlightedProductFilterType HighlightedProductFilterType;
        static readonly AnswerToQuestionProductFilterType AnswerToLogicalQuestionProductFilterType;

        /// <summary>
        /// All twenty instances are created first and only then added, so PossibleInstances
        /// receives them in the sequence of the Add calls. That sequence is the order in which
        /// Parse tests them for a match.
        /// </summary>
        static ConfigurationProductFilterType()
        {
            CategoryHierarchyProductFilterType = new CategoryHierarchyProductFilterType();
            BrandHierarchyProductFilterType = new BrandHierarchyProductFilterType();
            Codelist1ProductFilterType = new Codelist1ProductFilterType();
            Codelist2ProductFilterType = new Codelist2ProductFilterType();
            Codelist3ProductFilterType = new Codelist3ProductFilterType();
            Codelist4ProductFilterType = new Codelist4ProductFilterType();
            Codelist5ProductFilterType = new Codelist5ProductFilterType();
            Codelist6ProductFilterType = new Codelist6ProductFilterType();
            Codelist7ProductFilterType = new Codelist7ProductFilterType();
            Codelist8ProductFilterType = new Codelist8ProductFilterType();
            Codelist9ProductFilterType = new Codelist9ProductFilterType();
            Codelist10ProductFilterType = new Codelist10ProductFilterType();
            Codelist11ProductFilterType = new Codelist11ProductFilterType();
            Codelist12ProductFilterType = new Codelist12ProductFilterType();
            ListingProductFilterType = new ListingProductFilterType();
            CampaignProductFilterType = new CampaignProductFilterType();
            PowerProductFilterType = new PowerProductFilterType();
            NewProductProductFilterType = new NewProductProductFilterType();
            HighlightedProductFilterType = new HighlightedProductFilterType();
            AnswerToLogicalQuestionProductFilterType = new AnswerToQuestionProductFilterType();

            PossibleInstances.Add(CategoryHierarchyProductFilterType);
            PossibleInstances.Add(BrandHierarchyProductFilterType);
            PossibleInstances.Add(Codelist1ProductFilterType);
            PossibleInstances.Add(Codelist2ProductFilterType);
            PossibleInstances.Add(Codelist3ProductFilterType);
            PossibleInstances.Add(Codelist4ProductFilterType);
            PossibleInstances.Add(Codelist5ProductFilterType);
            PossibleInstances.Add(Codelist6ProductFilterType);
            PossibleInstances.Add(Codelist7ProductFilterType);
            PossibleInstances.Add(Codelist8ProductFilterType);
            PossibleInstances.Add(Codelist9ProductFilterType);
            PossibleInstances.Add(Codelist10ProductFilterType);
            PossibleInstances.Add(Codelist11ProductFilterType);
            PossibleInstances.Add(Codelist12ProductFilterType);
            PossibleInstances.Add(ListingProductFilterType);
            PossibleInstances.Add(CampaignProductFilterType);
            PossibleInstances.Add(PowerProductFilterType);
            PossibleInstances.Add(NewProductProductFilterType);
            PossibleInstances.Add(HighlightedProductFilterType);
            PossibleInstances.Add(AnswerToLogicalQuestionProductFilterType);
        }

        /// <summary>
        /// Forwards the name to NamedInstance. This Name is what Parse compares, for example
        /// "ProductCodelist6" for the sixth codelist type.
        /// </summary>
        protected ConfigurationProductFilterType(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the PossibleInstances collection itself, typed as IEnumerable so that callers
        /// can only enumerate it.
        /// </summary>
        internal static IEnumerable<ConfigurationProductFilterType> Instances => PossibleInstances;

        /// <summary>
        /// Returns the first registered instance whose Name equals the argument under ordinal,
        /// case-insensitive comparison, so "productcodelist6" and "PRODUCTCODELIST6" both give the
        /// sixth codelist type. A null or unknown name makes FirstOrDefault return null, and
        /// callers must handle that.
        /// </summary>
        internal static ConfigurationProductFilterType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each concrete type supplies the editable filters. The codelist types ignore every
        /// argument and return one filter, so the parameters matter only to types that read them.
        /// </summary>
        internal abstract IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions);

        /// <summary>
        /// Historical counterpart of GetEditableFilters, taking the same arguments but producing
        /// HistoricalMonitoringProductFilter objects.
        /// </summary>
        internal abstract IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions);
    }
}
