using System;

namespace Dispatcher.Controls.Annotations
{
	/// <summary>
	/// The format argument is not stored in any property. It exists only as the constructor
	/// argument recorded in the assembly's metadata. AllowMultiple lets one assembly declare
	/// several formats.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
	{
		/// <summary>
		/// The body is empty on purpose: the format survives only as attribute metadata, not as
		/// state.
		/// </summary>
		public AspMvcAreaViewLocationFormatAttribute(string format)
		{
		}
	}

	/// <summary>
	/// Same pattern as above: presence plus the constructor argument is the whole payload.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcMasterLocationFormatAttribute : Attribute
	{
		public AspMvcMasterLocationFormatAttribute(string format)
		{
		}
	}

	/// <summary>
	/// Same pattern as above. The partial view format is kept only in metadata.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
	{
		public AspMvcPartialViewLocationFormatAttribute(string format)
		{
		}
	}

	/// <summary>
	/// Same pattern as above. Several view formats may be declared on one assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcViewLocationFormatAttribute : Attribute
	{
		public AspMvcViewLocationFormatAttribute(string format)
		{
		}
	}

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC action.
	/// If applied to a method, the MVC action name is calculated as the method name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcActionAttribute : Attribute
    {
        /// <summary>
        /// This form marks the method itself and leaves AnonymousProperty unassigned.
        /// </summary>
        public AspMvcActionAttribute()
        {
        }

        /// <summary>
        /// NotNull is only an annotation; nothing here checks the argument before storing it.
        /// </summary>
        public AspMvcActionAttribute([NotNull] string anonymousProperty)
        {
            AnonymousProperty = anonymousProperty;
        }

        /// <summary>
        /// The private setter means the value is fixed once the constructor has run.
        /// </summary>
        [NotNull]
		public string AnonymousProperty { get; private set; }
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC area.
	/// Use this attribute for custom wrappers similar to 
	/// <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcAreaAttribute : PathReferenceAttribute
    {
        /// <summary>
        /// This derives from PathReferenceAttribute instead of Attribute, unlike most markers in
        /// this file.
        /// </summary>
        public AspMvcAreaAttribute()
        {
        }

        /// <summary>
        /// The argument is stored as given; no check is made here.
        /// </summary>
        public AspMvcAreaAttribute([NotNull] string anonymousProperty)
        {
            AnonymousProperty = anonymousProperty;
        }

        [NotNull]
		public string AnonymousProperty { get; private set; }
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC controller. If applied to a method, 
	/// the MVC controller name is calculated as the method name with a 'Controller' suffix removed. 
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcControllerAttribute : Attribute
    {
        /// <summary>
        /// This form marks the method itself and leaves AnonymousProperty unassigned.
        /// </summary>
        public AspMvcControllerAttribute()
        {
        }

        /// <summary>
        /// The argument is stored as given; no check is made here.
        /// </summary>
        public AspMvcControllerAttribute([NotNull] string anonymousProperty)
        {
            AnonymousProperty = anonymousProperty;
        }

        [NotNull]
		public string AnonymousProperty { get; private set; }
    }
    
	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC Master. Use this attribute 
	/// for custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is a MVC model type. Use this attribute 
	/// for custom wrappers similar to
	/// <c>System.Web.Mvc.Controller.View(String, Object)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }
    /// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC partial view.
	/// If applied to a method, the MVC partial view name is calculated as the method name. 
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }
    
	/// <summary>
	/// ASP.NET MVC attribute. Allows disabling inspections for MVC views within a class or a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC display template.
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC editor template.
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Html.EditorExtensions.EditorForModel(HtmlHelper, String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC template.
	/// Use this attribute for custom wrappers similar to
	/// <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    /// <summary>
	/// ASP.NET MVC attribute. Indicates that parameter is an MVC view. If applied to a method, 
	/// the MVC view name is calculated as the method name.
	/// Use this attribute for custom wrappers similar to
	/// <c>System.Web.Mvc.Controller.View(Object)</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

	/// <summary>
	/// ASP.NET MVC attribute. When applied to a parameter of an attribute,
	/// indicates that this parameter is an MVC action name.
	/// </summary>
	/// <example><code>
	/// [ActionName("Foo")]
	/// public ActionResult Login(string returnUrl) {
	///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
	///   return RedirectToAction("Bar"); // Error: Cannot resolve action
	/// }
	/// </code></example>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
	public sealed class AspMvcActionSelectorAttribute : Attribute
	{
    }

	/// <summary>
	/// Inherited = true also carries the marker to overriding members and derived types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
		Inherited = true)]
	public sealed class HtmlElementAttributesAttribute : Attribute
	{
        /// <summary>
        /// This form leaves Name unassigned.
        /// </summary>
        public HtmlElementAttributesAttribute()
        {
        }

        /// <summary>
        /// The name is stored as given; no check is made here.
        /// </summary>
        public HtmlElementAttributesAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
		Inherited = true)]
	public sealed class HtmlAttributeValueAttribute : Attribute
	{
        /// <summary>
        /// Unlike HtmlElementAttributesAttribute, this one has no parameterless form, so a name is
        /// always supplied.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }

	/// <summary>
	/// This marker carries no data; its presence alone is the signal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute
	{
    }
}
