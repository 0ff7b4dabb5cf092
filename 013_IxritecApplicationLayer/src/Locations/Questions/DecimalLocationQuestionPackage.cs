/*
 * Immutable result row for converting a decimal answer between product packages. It holds the
 * package the quantity was given in, a target package, the given quantity and the equivalent
 * quantity in the target. EditableDecimalLocationQuestion.ConvertAnswerToPackages creates one row
 * per target package.
 */
using System;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Questions
{
	public class DecimalLocationQuestionPackage
	{
		private readonly ProductPackage _sourcePackage;
		private readonly ProductPackage _destinationPackege;
		private readonly Decimal _sourcePackageQty;
		private readonly Decimal _destinationPackageQty;

		internal DecimalLocationQuestionPackage(ProductPackage sourcePackage, ProductPackage destinationPackege, Decimal sourcePackageQty, Decimal destinationPackageQty)
		{
			_sourcePackage = sourcePackage;
			_destinationPackege = destinationPackege;
			_sourcePackageQty = sourcePackageQty;
			_destinationPackageQty = destinationPackageQty;
		}

		public ProductPackage SourcePackage { get { return _sourcePackage; } }

		public ProductPackage DestinationPackage { get { return _destinationPackege; } }

		public Decimal SourcePackageQty { get { return _sourcePackageQty; } }

		public Decimal DestinationPackageQty { get { return _destinationPackageQty; } }
	}
}
