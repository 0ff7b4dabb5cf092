// ReSharper disable UnusedMethodReturnValue.Global

namespace Ixritec.BusinessLayer.Properties {
	using System;

	/// <summary>
	///   ASP.NET MVC controller attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcControllerAttribute : Attribute {
		/// <summary>
		///   Initializes a new instance of the <see cref="AspMvcControllerAttribute" /> class.
		/// </summary>
		public AspMvcControllerAttribute() { }

		/// <summary>
		///   Initializes a new instance of the <see cref="AspMvcControllerAttribute" /> class.
		/// </summary>
		/// <param name="anonymousProperty">Anonymous property name</param>
		public AspMvcControllerAttribute(string anonymousProperty) {
			// Set only through this constructor; the parameterless constructor leaves it null.
			AnonymousProperty = anonymousProperty;
		}

		/// <summary>
		///   Anonymous property name.
		/// </summary>
		[UsedImplicitly]
		public string AnonymousProperty { get; private set; }
	}

	/// <summary>
	///   Indicates layout parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute { }

	/// <summary>
	///   Indicates model type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute { }

	/// <summary>
	///   Indicates partial view of ASP.NET MVC.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

	/// <summary>
	///   Indicates view error suppression for controller or action.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

	/// <summary>
	///   Indicates display template.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

	/// <summary>
	///   Indicates editor template.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute { }

	/// <summary>
	///   Indicates view of ASP.NET MVC.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

	/// <summary>
	///   Indicates ASP.NET MVC action selector parameter or property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class AspMvcActionSelectorAttribute : Attribute { }

	/// <summary>
	///   ASP.NET MVC Razor section; prevents "section is defined but never used" warning (see http://devnet.jetbrains.net/docs/DOC-1034)
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute { }
}
