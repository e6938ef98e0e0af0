/*
 * Gives typed access to the string resources embedded in this assembly under
 * XSpreadSheet.Tests.Resource. The ResourceManager is created on first use and cached in a static
 * field. SampleXML is read through it in whatever culture has been assigned to Culture.
 */
namespace XSpreadSheet.Tests {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access and reused afterwards; if two threads race here, each
                // builds one and the last assignment wins.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("XSpreadSheet.Tests.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Null unless set, in which case ResourceManager lookups use the current UI
                // culture.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string SampleXML {
            get {
                // GetString returns null when no resource named SampleXML exists for the culture
                // or its fallbacks.
                return ResourceManager.GetString("SampleXML", resourceCulture);
            }
        }
    }
}
