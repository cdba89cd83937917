/*
 * Declares attribute types that only carry metadata, with no logic that runs. Each type either has
 * no members or stores its constructor argument unchanged in a read-only property. AttributeUsage
 * limits where each one may be placed, and AllowMultiple marks the ones that may appear more than
 * once on a single target.
 */
using System;

namespace Garsatra.Annotations
{
    /// <summary>
    /// AllowMultiple lets one property, field or parameter carry several of these, each holding a
    /// single Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute {
		/// <summary>
		/// The NotNull marker on the parameter is not checked, so a null name is stored as given.
		/// </summary>
		public ValueProviderAttribute([NotNull] string name) {
			this.Name = name;
		}

		[NotNull] 
		public string Name { get; }
	}

	/// <summary>
	/// The same marker is applied to the constructor parameters and properties throughout this
	/// file; it constrains nothing at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate)]
	public sealed class NotNullAttribute : Attribute { }

	/// <summary>
	/// May be placed only on parameters and carries no data.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InvokerParameterNameAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizationRequiredAttribute : Attribute {
		/// <summary>
		/// The parameterless form chains to true, so [LocalizationRequired] and
		/// [LocalizationRequired(true)] produce the same Required value.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true) { }
		public LocalizationRequiredAttribute(bool required) {
			this.Required = required;
		}

		public bool Required { get; }
	}

	/// <summary>
	/// Limited to classes, structs and interfaces, with no members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

	/// <summary>
	/// The attribute is applied to its own declaration with typeof(Attribute), which C# allows.
	/// AllowMultiple lets one class name several required base types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute {
		/// <summary>
		/// Stores the type exactly as passed; it does not check that the type is an attribute type.
		/// </summary>
		public BaseTypeRequiredAttribute([NotNull] Type baseType) {
			this.BaseType = baseType;
		}

		[NotNull] 
		public Type BaseType { get; }
	}

	/// <summary>
	/// A parameter-only marker with no data.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InstantHandleAttribute : Attribute { }

	/// <summary>
	/// Pure and SourceTemplate are method-only markers that hold no state.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PureAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SourceTemplateAttribute : Attribute { }

	/// <summary>
	/// The six location-format attributes that start here share one shape: they may be placed on an
	/// assembly, property or field, may repeat, and keep one Format string unchanged. The Area
	/// variants differ only in their type names.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute {
		public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute {
		public AspMvcAreaPartialViewLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute {
		public AspMvcAreaViewLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcMasterLocationFormatAttribute : Attribute {
		public AspMvcMasterLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute {
		public AspMvcPartialViewLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class AspMvcViewLocationFormatAttribute : Attribute {
		public AspMvcViewLocationFormatAttribute([NotNull] string format) {
			this.Format = format;
		}

		[NotNull] 
		public string Format { get; }
	}

	/// <summary>
	/// The ASP.NET MVC markers from here on have no members, so only their AttributeUsage tells
	/// them apart. ModelType may go only on parameters, and SuppressViewError only on classes or
	/// methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSuppressViewErrorAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute { }
}
