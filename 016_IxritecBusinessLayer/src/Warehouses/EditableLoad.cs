/*
 * Collects load items for a warehouse and stores them through WarehouseRepository.SaveLoad. Each
 * Save overload first checks that the warehouse user's configuration allows inventory adjustment
 * in. It then passes this load to the repository with an optional customer and an optional
 * compensation id. The repository and the item collection are created on first use.
 */
using System;

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Warehouses.Repository;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class EditableLoad
   { 
      private readonly Warehouse _warehouse;
      private readonly Lazy<EditableLoadItemCollection> _editableLoadItems = new Lazy<EditableLoadItemCollection>(() => new EditableLoadItemCollection());
      private readonly Lazy<WarehouseRepository> _warehouseRepository = new Lazy<WarehouseRepository>(() => new WarehouseRepository());

      internal EditableLoad(Warehouse warehouse)
      {
         _warehouse = warehouse;
      }

      public EditableLoadItemCollection EditableLoadItems => _editableLoadItems.Value;
      internal int? LoadInternalId { get; set; }
      internal string LoadId { get; set; }

      internal Warehouse Warehouse => _warehouse;

      public void Save(Customer customer)
      {
         // The check runs before the repository call, so a refused user gets
         // InvalidOperationException and SaveLoad is never reached.
         CheckIfUserHasPermissionToPerformLoad();
         _warehouseRepository.Value.SaveLoad(this, customer, null);
      }

      public void Save()
      {
         CheckIfUserHasPermissionToPerformLoad();
         _warehouseRepository.Value.SaveLoad(this, null, null);
      }

      /// <summary>
      /// Called with a final compensation, whose customer and compensation id go to SaveLoad in
      /// place of the nulls that the public overloads send.
      /// </summary>
      internal void Save(FinalCompensation finalCompensation)
      {
         CheckIfUserHasPermissionToPerformLoad();
         _warehouseRepository.Value.SaveLoad(this, finalCompensation.Customer, finalCompensation.CompensationInternalId);
      }

      private void CheckIfUserHasPermissionToPerformLoad()
      {
         if (!_warehouse.User.Configuration.IsInventoryAdjustmentInAllowed)
         {
            throw new InvalidOperationException();
         }
      }
   }
}
