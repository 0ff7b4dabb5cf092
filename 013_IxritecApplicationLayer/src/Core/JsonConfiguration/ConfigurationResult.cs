using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration
{
   /// <summary>
   /// Result holder.
   /// </summary>
   /// <typeparam name="T">Type of configuration result.</typeparam>
   public class ConfigurationResult<T>
   {
      /// <summary>
      /// Gets or sets the validation.
      /// </summary>
      /// <value>The validation.</value>
      public JsonConfigurationError Validation { get; set; }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      /// <value>The value.</value>
      public T Value { get; set; }
   }
}
