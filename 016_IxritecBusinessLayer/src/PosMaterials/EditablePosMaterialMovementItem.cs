/*
 * Base for editable movement line items: it fixes the movement type, the item's internal id and
 * its product at construction, and carries the custom codelist, text, integer, decimal and note
 * fields users fill in. Labels and the possible values of the six item codelists are static and
 * shared by every item; the value sets load on first read and stay cached for the process.
 * Subclasses supply the serial-number kind.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public abstract class EditablePosMaterialMovementItem
	{
		private readonly PosMaterialMovementType _posMaterialMovementType;
		private readonly int _posMaterialMovementItemInternalId;
		private readonly Product _product;
		/// <summary>
		/// Null for items built from a plain Product; only the PosMaterial constructor sets it, to
		/// the source POS material's id.
		/// </summary>
		private readonly int? _posMaterialInternalId;

		/// <summary>
		/// Builds an item from a product alone, leaving SourcePosMaterialInternalId null.
		/// </summary>
		protected EditablePosMaterialMovementItem(PosMaterialMovementType posMaterialMovementType, int posMaterialMovementItemInternalId, Product product)
		{
			_posMaterialMovementType = posMaterialMovementType;
			_posMaterialMovementItemInternalId = posMaterialMovementItemInternalId;
			_product = product;
			_posMaterialInternalId = null;
		}

		/// <summary>
		/// A PosMaterial is assignable to Product and is stored as the item's Product; its
		/// PosMaterialInternalId is kept, so SourcePosMaterialInternalId is non-null.
		/// </summary>
		protected EditablePosMaterialMovementItem(PosMaterialMovementType posMaterialMovementType, int posMaterialMovementItemInternalId, PosMaterial posMaterial)
		{
			_posMaterialMovementType = posMaterialMovementType;
			_posMaterialMovementItemInternalId = posMaterialMovementItemInternalId;
			_product = posMaterial;
			_posMaterialInternalId = posMaterial.PosMaterialInternalId;
		}

		public PosMaterialMovementType PosMaterialMovementType => _posMaterialMovementType;

		public int PosMaterialMovementItemInternalId => _posMaterialMovementItemInternalId;

		public Product Product => _product;

		/// <summary>
		/// Each concrete item reports whether it is tracked by serial number or by quantity.
		/// </summary>
		public abstract PosMaterialSerialNumberType PosMaterialSerialNumberType { get; }

		public CodelistItem Codelist1Value { get; set; }

		/// <summary>
		/// Static, so one collection per codelist serves all items in the process; it is built on
		/// the first read of Codelist1PossibleValues and reused afterwards.
		/// </summary>
		private static readonly Lazy<CodelistItemCollection> Codelist1Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist1));

		public CodelistItem Codelist2Value { get; set; }

		private static readonly Lazy<CodelistItemCollection> Codelist2Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist2));

		public CodelistItem Codelist3Value { get; set; }

		private static readonly Lazy<CodelistItemCollection> Codelist3Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist3));

		public CodelistItem Codelist4Value { get; set; }

		private static readonly Lazy<CodelistItemCollection> Codelist4Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist4));

		public CodelistItem Codelist5Value { get; set; }

		private static readonly Lazy<CodelistItemCollection> Codelist5Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist5));

		public CodelistItem Codelist6Value { get; set; }

		private static readonly Lazy<CodelistItemCollection> Codelist6Collection =
			new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist6));

		/// <summary>
		/// Labels are read through CustomLabelLoader on every access, not cached here.
		/// </summary>
		public static string Codelist1Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist1);

		public static string Codelist2Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist2);

		public static string Codelist3Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist3);

		public static string Codelist4Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist4);

		public static string Codelist5Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist5);

		public static string Codelist6Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist6);

		public static string TextFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomText);

		public string TextField { get; set; }

		public static string IntegerFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomInteger);

		public int? IntegerField { get; set; }

		public static string DecimalFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomDecimal);

		public decimal? DecimalField { get; set; }

		public string Note { get; set; }

		/// <summary>
		/// Static because the possible values do not depend on the item, unlike the selected
		/// CodelistNValue, which each item holds on its own.
		/// </summary>
		public static CodelistItemCollection Codelist1PossibleValues => Codelist1Collection.Value;

		public static CodelistItemCollection Codelist2PossibleValues => Codelist2Collection.Value;

		public static CodelistItemCollection Codelist3PossibleValues => Codelist3Collection.Value;

		public static CodelistItemCollection Codelist4PossibleValues => Codelist4Collection.Value;

		public static CodelistItemCollection Codelist5PossibleValues => Codelist5Collection.Value;

		public static CodelistItemCollection Codelist6PossibleValues => Codelist6Collection.Value;

		/// <summary>
		/// Internal, so only business-layer code can see which POS material, if any, the item was
		/// built from.
		/// </summary>
		internal int? SourcePosMaterialInternalId => _posMaterialInternalId;
	}
}
