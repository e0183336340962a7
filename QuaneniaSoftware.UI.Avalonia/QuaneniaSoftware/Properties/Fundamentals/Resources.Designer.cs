namespace QuaneniaSoftware.Properties.Fundamentals {
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public class Resources {

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources() {
		}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuaneniaSoftware.Properties.Fundamentals.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		/// <summary>
		/// Looks up a localized string for the exception prompt copy button.
		/// </summary>
		public static string UIExceptionPromptCopyButtonText {
			get {
				return ResourceManager.GetString("UIExceptionPromptCopyButtonText", resourceCulture);
			}
		}

		/// <summary>
		/// Looks up a localized string for the exception prompt details label.
		/// </summary>
		public static string UIExceptionPromptDetailsLabelText {
			get {
				return ResourceManager.GetString("UIExceptionPromptDetailsLabelText", resourceCulture);
			}
		}

		/// <summary>
		/// Looks up a localized string for the collapsed exception prompt details toggle.
		/// </summary>
		public static string UIExceptionPromptToggleDetailsCollapsedText {
			get {
				return ResourceManager.GetString("UIExceptionPromptToggleDetailsCollapsedText", resourceCulture);
			}
		}

		/// <summary>
		/// Looks up a localized string for the expanded exception prompt details toggle.
		/// </summary>
		public static string UIExceptionPromptToggleDetailsExpandedText {
			get {
				return ResourceManager.GetString("UIExceptionPromptToggleDetailsExpandedText", resourceCulture);
			}
		}
	}
}
