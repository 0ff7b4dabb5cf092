/*
 * Keeps a fixed registry of product filter types for compensation configurations and finds them by
 * name. The static constructor builds one instance of each of twenty concrete types. It adds them,
 * in a set order, to PossibleInstances, which Instances exposes and Parse searches. Each concrete
 * type turns its filter into a compensated or compensation filter through the two abstract
 * methods. Those methods receive the filter parameter, customer and sales team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters
{
	using Core;

	internal abstract class ConfigurationProductFilterType : NamedInstance<ConfigurationProductFilterType>
	{
		/// <summary>
		/// Runs once, before the first use of any static member, so Instances and Parse see the
		/// full registry. Instances are created first and added in a second pass. The add order is
		/// the order Instances yields and the order Parse searches.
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
			ReturnablesProductFilterType = new ReturnablesProductFilterType();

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
            PossibleInstances.Add(ReturnablesProductFilterType);
		}

		/// <summary>
		/// Protected, so only subclasses, each passing its own name, can create instances.
		/// </summary>
		protected ConfigurationProductFilterType(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Yields the registered instances in the order the static constructor added them.
		/// </summary>
		internal static IEnumerable<ConfigurationProductFilterType> Instances
		{
			get { return PossibleInstances; }
		}

		internal static ConfigurationProductFilterType Parse(string name)
		{
			// Matches Name with an ordinal, case-insensitive comparison, and the first match wins.
			// Parse("productcodelist3") finds an instance named "ProductCodelist3". An unknown
			// name returns null, so callers must check the result.
			return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The Listing and Power types return null here when customer is null, so callers must
		/// allow for a null result.
		/// </summary>
		internal abstract CompensatedProductFilter GetCompensatedFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam);
		/// <summary>
		/// The Codelist3 to Codelist9, Highlighted, Listing, NewProduct and Power types return null
		/// here for every input.
		/// </summary>
		internal abstract CompensationProductFilter GetCompensationFilter(string filterParameter, BusinessLayer.Customers.Customer customer, BusinessLayer.SalesTeams.SalesTeam salesTeam);

		/// <summary>
		/// One readonly field per registered instance, and only the static constructor assigns
		/// them.
		/// </summary>
		private static readonly CategoryHierarchyProductFilterType CategoryHierarchyProductFilterType;
		private static readonly BrandHierarchyProductFilterType BrandHierarchyProductFilterType;
		private static readonly Codelist1ProductFilterType Codelist1ProductFilterType;
		private static readonly Codelist2ProductFilterType Codelist2ProductFilterType;
		private static readonly Codelist3ProductFilterType Codelist3ProductFilterType;
		private static readonly Codelist4ProductFilterType Codelist4ProductFilterType;
		private static readonly Codelist5ProductFilterType Codelist5ProductFilterType;
		private static readonly Codelist6ProductFilterType Codelist6ProductFilterType;
		private static readonly Codelist7ProductFilterType Codelist7ProductFilterType;
		private static readonly Codelist8ProductFilterType Codelist8ProductFilterType;
		private static readonly Codelist9ProductFilterType Codelist9ProductFilterType;
		private static readonly Codelist10ProductFilterType Codelist10ProductFilterType;
		private static readonly Codelist11ProductFilterType Codelist11ProductFilterType;
		private static readonly Codelist12ProductFilterType Codelist12ProductFilterType;
		private static readonly ListingProductFilterType ListingProductFilterType;
		private static readonly CampaignProductFilterType CampaignProductFilterType;
		private static readonly PowerProductFilterType PowerProductFilterType;
		private static readonly NewProductProductFilterType NewProductProductFilterType;
		private static readonly HighlightedProductFilterType HighlightedProductFilterType;
		private static readonly ReturnablesProductFilterType ReturnablesProductFilterType;

	}
}
