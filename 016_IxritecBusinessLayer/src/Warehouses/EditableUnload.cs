/*
 * Collects unload items for a warehouse, checks them through a ValidationRepository bound to this
 * unload, and stores them through WarehouseRepository.SaveUnload. Every Save overload runs
 * Validate first and throws InvalidOperationException when its Result is false, so the repository
 * is reached only after validation passes. The item collection gets the same validation repository
 * and hands it to each item it creates.
 */
using System;

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Warehouses.Repository;

namespace Ixritec.BusinessLayer.Warehouses
{
   public class EditableUnload
   {
      private readonly Warehouse _warehouse;
      private readonly Lazy<EditableUnloadItemCollection> _editableUnloadItems;
      private readonly Lazy<ValidationRepository> _validationRepository;
      private readonly Lazy<WarehouseRepository> _warehouseRepository = new Lazy<WarehouseRepository>(() => new WarehouseRepository());

      internal EditableUnload(Warehouse warehouse)
      {
         _warehouse = warehouse;
         // The lambda reads _validationRepository only when the items are first requested. By then
         // the next line has assigned that field, so the assignment order here does not leave it
         // null.
         _editableUnloadItems = new Lazy<EditableUnloadItemCollection>(() => new EditableUnloadItemCollection(_validationRepository.Value));
         _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository(this));
      }

      public EditableUnloadItemCollection EditableUnloadItems => _editableUnloadItems.Value;
      internal int? UnloadInternalId { get; set; }
      internal string UnloadId { get; set; }

      internal Warehouse Warehouse => _warehouse;

      public void Save(Customer customer)
      {
         if (!Validate().Result)
         {
            throw new InvalidOperationException();
         }

         _warehouseRepository.Value.SaveUnload(this, customer, null);
      }

      public void Save()
      {
         if (!Validate().Result)
         {
            throw new InvalidOperationException();
         }

         _warehouseRepository.Value.SaveUnload(this, null, null);
      }

      public UnloadValidation Validate()
      {
         return _validationRepository.Value.ValidateUnload();
      }

      /// <summary>
      /// Works like the public overloads but takes the customer and the draft id from a
      /// compensation draft.
      /// </summary>
      internal void Save(CompensationDraft compensationDraft)
      {
         if (!Validate().Result)
         {
            throw new InvalidOperationException();
         }

         _warehouseRepository.Value.SaveUnload(this, compensationDraft.Customer, compensationDraft.CompensationDraftInternalId);
      }
   }
}
