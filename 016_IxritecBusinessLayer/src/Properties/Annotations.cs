using System;

namespace Ixritec.BusinessLayer.Properties
{
   /// <summary>
   /// Indicates that marked element should be localized or not
   /// </summary>
   [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
   public sealed class LocalizationRequiredAttribute : Attribute
   {
      /// <summary>
      /// With no argument, Required is true.
      /// </summary>
      public LocalizationRequiredAttribute() : this(true)
      {
      }

      public LocalizationRequiredAttribute(bool required)
      {
         Required = required;
      }

      [UsedImplicitly]
      public bool Required { get; private set; }

      /// <summary>
      /// Two instances are equal exactly when their Required values match.
      /// </summary>
      public override bool Equals(object obj)
      {
         var attribute = obj as LocalizationRequiredAttribute;
         return attribute != null && attribute.Required == Required;
      }

      public override int GetHashCode()
      {
         return base.GetHashCode();
      }
   }

   /// <summary>
   /// FormatParameterName names the parameter of the marked method that holds the format string, so
   /// analysis can check the remaining arguments against it.
   /// </summary>
   [System.AttributeUsage(System.AttributeTargets.Constructor | System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
   public sealed class StringFormatMethodAttribute : System.Attribute
   {
      public StringFormatMethodAttribute(string formatParameterName)
      {
         FormatParameterName = formatParameterName;
      }
      [UsedImplicitly]
      public string FormatParameterName { get; private set; }
   }

   /// <summary>
   /// Indicates that the function argument should be string literal and match one
   /// of the parameters of the caller function. E.g., ReSharper highlights problems 
   /// if <see cref="System.ArgumentNullException"/> is passed wrong parameter name:
   /// 
   /// <code>
   /// void Foo(string param) {
   ///   if (param == null) 
   ///     throw new ArgumentNullException("par"); // Warning: Cannot resolve symbol 'par'
   /// }
   /// </code>
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
   public sealed class InvokerParameterNameAttribute : Attribute { }

   /// <summary>
   /// Indicates that the function is used to notify About changes in properties. 
   /// </summary>
   [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
   public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
   {
      public NotifyPropertyChangedInvocatorAttribute() { }

      /// <summary>
      /// ParameterName names the property-name parameter of the marked notifying method; the
      /// parameterless form leaves it null.
      /// </summary>
      public NotifyPropertyChangedInvocatorAttribute(string parameterName)
      {
         ParameterName = parameterName;
      }

      [UsedImplicitly]
      public string ParameterName { get; private set; }
   }

   /// <summary>
   /// Tells static analysis that the marked element may hold null, so uses should be checked.
   /// </summary>
   [AttributeUsage(
      AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Method, 
      AllowMultiple = false, 
      Inherited = true)]
   public sealed class CanBeNullAttribute : Attribute { }

   /// <summary>
   /// Tells static analysis that the marked element should never be null.
   /// </summary>
   [AttributeUsage(
      AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Method, 
      AllowMultiple = false, 
      Inherited = true)]
   public sealed class NotNullAttribute : Attribute { }

   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
   public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

   /// <summary>
   /// Applied to itself, so it may only mark attribute classes. AllowMultiple is true because each
   /// instance stores a single base type in a one-element array; several base types need several
   /// attributes.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
   [BaseTypeRequired(typeof(Attribute))]
   public sealed class BaseTypeRequiredAttribute : Attribute
   {
      public BaseTypeRequiredAttribute(Type baseType)
      {
         BaseTypes = new[] {baseType};
      }

      public Type[] BaseTypes { get; private set; }
   }

   /// <summary>
   /// Marks a symbol that is used without a visible reference (reflection, binding), so analysis
   /// does not report it as unused.
   /// </summary>
   [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
   public sealed class UsedImplicitlyAttribute : Attribute
   {
   }

   /// <summary>
   /// Applied to an attribute class: symbols marked with that attribute count as implicitly used.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public sealed class MeansImplicitUseAttribute : Attribute
   {
   }

   [MeansImplicitUse]
   public sealed class PublicAPIAttribute : Attribute
   {
      public PublicAPIAttribute()
      {
      }

      public PublicAPIAttribute(string comment)
      {
      }
   }

   /// <summary>
   /// Marks a parameter whose argument, such as a delegate or enumerable, is used only during the
   /// call and not kept afterwards.
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
   public sealed class InstantHandleAttribute : Attribute
   {
   }

   /// <summary>
   /// Marks a method as having no observable side effects, so analysis can flag calls whose result
   /// is ignored.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method, Inherited = true)]
   public sealed class PureAttribute : Attribute
   {
   }

   /// <summary>
   /// When applied to a target attribute, specifies that
   /// a parameter of the decorated method should be a file or directory path that
   /// represents the root for the base path parameter of the attribute
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter)]
   public class PathReferenceAttribute : Attribute
   {
      public PathReferenceAttribute() { }

      /// <summary>
      /// The argument is itself marked with this attribute, so analysis treats basePath as a path
      /// too.
      /// </summary>
      [UsedImplicitly]
      public PathReferenceAttribute([PathReference] string basePath)
      {
         BasePath = basePath;
      }

      [UsedImplicitly]
      public string BasePath { get; private set; }
   }

   // ASP.NET MVC attributes

   [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
   public sealed class AspMvcActionAttribute : Attribute
   {

      /// <summary>
      /// Stays null when the parameterless constructor is used.
      /// </summary>
      [UsedImplicitly]
      public string AnonymousProperty { get; private set; }
      public AspMvcActionAttribute() { }
      public AspMvcActionAttribute(string anonymousProperty)
      {
         AnonymousProperty = anonymousProperty;
      }
   }

   /// <summary>
   /// Derives from PathReferenceAttribute, so it is a path reference as well. Neither constructor
   /// passes a base path, so BasePath always stays null.
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter)]
   public sealed class AspMvcAreaAttribute : PathReferenceAttribute
   {
      [UsedImplicitly]
      public string AnonymousProperty { get; private set; }
      [UsedImplicitly]
      public AspMvcAreaAttribute() { }
      public AspMvcAreaAttribute(string anonymousProperty)
      {
         AnonymousProperty = anonymousProperty;
      }
   }
}
