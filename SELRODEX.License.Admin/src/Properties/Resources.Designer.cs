namespace SELRODEX.License.Admin.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SELRODEX.License.Admin.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdminStatus_CannotReadFile {
            get {
                return ResourceManager.GetString("AdminStatus_CannotReadFile", resourceCulture);
            }
        }
        
        internal static string AdminStatus_CannotSetPassword {
            get {
                return ResourceManager.GetString("AdminStatus_CannotSetPassword", resourceCulture);
            }
        }
        
        internal static string AdminStatus_DotNetDllBroken {
            get {
                return ResourceManager.GetString("AdminStatus_DotNetDllBroken", resourceCulture);
            }
        }
        
        internal static string AdminStatus_InsufMem {
            get {
                return ResourceManager.GetString("AdminStatus_InsufMem", resourceCulture);
            }
        }
        
        internal static string AdminStatus_InvalidContext {
            get {
                return ResourceManager.GetString("AdminStatus_InvalidContext", resourceCulture);
            }
        }
        
        internal static string AdminStatus_LmNotFound {
            get {
                return ResourceManager.GetString("AdminStatus_LmNotFound", resourceCulture);
            }
        }
        
        internal static string AdminStatus_LmTooOld {
            get {
                return ResourceManager.GetString("AdminStatus_LmTooOld", resourceCulture);
            }
        }
        
        internal static string AdminStatus_LocalNetWorkError {
            get {
                return ResourceManager.GetString("AdminStatus_LocalNetWorkError", resourceCulture);
            }
        }
        
        internal static string AdminStatus_LocalOnly_And_NoIntegratedLm {
            get {
                return ResourceManager.GetString("AdminStatus_LocalOnly_And_NoIntegratedLm", resourceCulture);
            }
        }
        
        internal static string AdminStatus_PasswordRequired {
            get {
                return ResourceManager.GetString("AdminStatus_PasswordRequired", resourceCulture);
            }
        }
        
        internal static string AdminStatus_ProgramErrorCommon {
            get {
                return ResourceManager.GetString("AdminStatus_ProgramErrorCommon", resourceCulture);
            }
        }
        
        internal static string AdminStatus_ScopeResultsEmpty {
            get {
                return ResourceManager.GetString("AdminStatus_ScopeResultsEmpty", resourceCulture);
            }
        }
        
        internal static string AdminStatus_StatusOK {
            get {
                return ResourceManager.GetString("AdminStatus_StatusOK", resourceCulture);
            }
        }
        
        internal static string AdminStatus_Unkown {
            get {
                return ResourceManager.GetString("AdminStatus_Unkown", resourceCulture);
            }
        }
        
        internal static string AdminStatus_UpdateError {
            get {
                return ResourceManager.GetString("AdminStatus_UpdateError", resourceCulture);
            }
        }
        
        internal static string Hasp_No_Api_Dylib {
            get {
                return ResourceManager.GetString("Hasp_No_Api_Dylib", resourceCulture);
            }
        }
    }
}
