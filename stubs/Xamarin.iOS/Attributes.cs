// Stand-in for the binding attributes of Xamarin.iOS: Foundation's Export/Register/Outlet/Model/Protocol and the
// binding generator's BaseType/Static/Wrap/Override (global namespace). Plain markers; nothing reads them but the
// stand-in's own lookups (Register names for UIApplication.Main, Export selectors for NSNotificationCenter).
using System;
using ObjCRuntime;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public sealed class BaseTypeAttribute : Attribute
{
	public BaseTypeAttribute(Type t) { }
}

[AttributeUsage(AttributeTargets.All)]
public sealed class StaticAttribute : Attribute { }

[AttributeUsage(AttributeTargets.All)]
public sealed class OverrideAttribute : Attribute { }

[AttributeUsage(AttributeTargets.All)]
public sealed class WrapAttribute : Attribute
{
	public WrapAttribute(string methodName) { }
}

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = true)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector) { Selector = selector; }
		/// <summary>
		/// The semantic argument is dropped in this stub, whereas Xamarin.iOS keeps it in the
		/// attribute's ArgumentSemantic property.
		/// </summary>
		public ExportAttribute(string selector, ArgumentSemantic semantic) { Selector = selector; }
		public string Selector { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		/// <summary>
		/// The isWrapper argument is ignored here, whereas Xamarin.iOS stores it as IsWrapper.
		/// </summary>
		public RegisterAttribute(string name, bool isWrapper) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute
	{
		public OutletAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class ModelAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class ProtocolAttribute : Attribute { }
}
