/*
 * Looks up how long an activity type lasts for one customer, falling back to a global row or a
 * 30-minute default. Each answer is cached per codelist item for the life of the repository
 * instance.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers.Repository
{
  internal class CustomerActivityTypeRepository
  {
    private const int DefaultDuration = 30;

    /// <summary>
    /// Of the global row (CUS_ID null) and this customer's row, the descending CUS_ID order decides
    /// which single row is returned; IsOverridden tells whether it was the customer's row.
    /// </summary>
    private const string CustomerActivityTypeStatement =
    @"
         select ATD_Duration as Duration, 
                CUS_ID is not null as IsOverridden 
         from AppointmentTypeDuration
         where APP_Type = @clKey 
           and (CUS_ID is null or CUS_ID = @customerId)
         order by CUS_ID desc limit 1";

    private readonly Customer _customer;
    private readonly Dictionary<int, CustomerActivityType> _cache;

    public CustomerActivityTypeRepository(Customer customer)
    {
      _customer = customer;
      _cache = new Dictionary<int, CustomerActivityType>();
    }

    public CustomerActivityType GetActivityType(CodelistItem type)
    {
      // Checked before the cache, so a wrong codelist always throws.
      if (type.CodelistInternalId != (int)CodelistItemId.ActivityType)
        throw new System.InvalidOperationException("CodelistItem is not ActivityType");
      CustomerActivityType result;
      if (_cache.ContainsKey(type.CodelistItemInternalId))
      {
        result = _cache[type.CodelistItemInternalId];
      }
      else
      {
        using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomerActivityTypeStatement, true,
          new DbIntParameter("@clKey", type.CodelistItemInternalId),
          new DbIntParameter("@customerId", _customer.CustomerInternalId)))
        {
          int duration = DefaultDuration;
          bool isOverridden = false;
          // No row gives 30 minutes, not overridden, while a row with a null duration gives 0
          // rather than the default. Defaults are cached too, so rows added later are not seen by
          // this instance.
          if (dataReader != null)
          {
            duration = dataReader.GetIntValue("Duration") ?? 0;
            isOverridden = dataReader.GetBoolValue("IsOverridden").Value;
          }
          result = new CustomerActivityType(type, duration, isOverridden);
          _cache.Add(type.CodelistItemInternalId, result);
        }
      }
      return result;
    }
  }
}
