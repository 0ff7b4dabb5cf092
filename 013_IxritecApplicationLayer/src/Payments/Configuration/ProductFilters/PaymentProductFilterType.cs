/*
 * Product filter types for payments: category and brand hierarchies, budget, and the twelve
 * codelists, numbered 0 to 14 by position.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Products.Configurations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Payments
{
	public enum PaymentProductFilterType
	{
		CategoryHierarchy,
		BrandHierarchy,
		Budget,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
	}
}
