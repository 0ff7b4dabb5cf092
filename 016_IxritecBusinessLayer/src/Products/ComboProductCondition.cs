/*
 * Loads one combo product condition by id: its type, its customer group and a maximum quantity
 * converted into single units. The select joins ProdPackU on the condition's product and packaging
 * unit name, so MaxAtomicQty is the maximum count times the units per package. A condition whose
 * packaging unit has no ProdPackU row produces no row, and the constructor throws
 * RecordNotFoundException. The customer group is loaded only when CustomerGroup is first read.
 */
namespace Ixritec.BusinessLayer.Products {
	using System;
	using Ixritec.BusinessLayer.Groups;
	using Ixritec.BusinessLayer.Infrastructure;
	using Ixritec.BusinessLayer.Infrastructure.Database;
	using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

	internal class ComboProductCondition {

		private const string ComboProductConditionStatement = @"
         select ComboProductCondition.CPC_ID as ComboProductConditionId,
                ComboProductCondition.CPC_IntType as ConditionType,
                ComboProductCondition.CPC_MaxQty * ProdPackU.PPU_Qty as MaxAtomicQty,
                ComboProductCondition.GRP_IdCus as CustomerGroupId,
                ComboProductCondition.PRD_ID as ProductId
           from ComboProductCondition
           join ProdPackU
             on ProdPackU.PRD_ID = ComboProductCondition.PRD_ID
            and ProdPackU.PPU_Name = ComboProductCondition.CPC_PackagingUnit
          where ComboProductCondition.CPC_ID = @cpcId";

		private Lazy<CustomerGroup> _customerGroup;

		internal ComboProductCondition(int conditionInternalId) {
			using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ComboProductConditionStatement, true, new DbIntParameter("cpcId", conditionInternalId))) {
				if (dataReaderRow == null) {
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(dataReaderRow);
			}
		}

		internal int ComboProductConditionId { get; private set; }
		internal ComboProductConditionType ConditionType { get; private set; }
		internal decimal MaxAtomicQty { get; private set; }

		public CustomerGroup CustomerGroup {
			get { return this._customerGroup.Value; }
		}

		private void FillFieldsFromDataReader(DbDataReaderRow readerRow) {
            // The id, MaxAtomicQty and CustomerGroupId are read with .Value, so a null in any of
            // them throws InvalidOperationException.
            this.ComboProductConditionId = readerRow.GetIntValue("ComboProductConditionId").Value;
			// The stored text maps to the enum ignoring case; text that matches no type throws.
			this.ConditionType = new ComboProductConditionTypeToDbValueConverter().Convert(readerRow.GetStringValue("ConditionType", true));
            // For example, a maximum of 3 in a packaging unit holding 12 gives 36.
            this.MaxAtomicQty = readerRow.GetDecimalValue("MaxAtomicQty").Value;
            int customerGroupId = readerRow.GetIntValue("CustomerGroupId").Value;
			this._customerGroup = new Lazy<CustomerGroup>(() => new CustomerGroup(customerGroupId));
		}
	}
}
