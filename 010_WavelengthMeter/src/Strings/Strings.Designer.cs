//------------------------------------------------------------------------------
// Strongly typed access to the status and error texts in Strings.resx, embedded as
// WavelengthMeter.Strings.Strings.resources.
//------------------------------------------------------------------------------

namespace WavelengthMeter.Strings {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WavelengthMeter.Strings.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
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
        ///   Looks up a localized string similar to Signal too low.
        /// </summary>
        public static string StatusSignalLow {
            get {
                return ResourceManager.GetString("StatusSignalLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signal too high.
        /// </summary>
        public static string StatusSignalHigh {
            get {
                return ResourceManager.GetString("StatusSignalHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference signal too low.
        /// </summary>
        public static string StatusRefLow {
            get {
                return ResourceManager.GetString("StatusRefLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference signal too high.
        /// </summary>
        public static string StatusRefHigh {
            get {
                return ResourceManager.GetString("StatusRefHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multimode signal detected.
        /// </summary>
        public static string WarningMultimode {
            get {
                return ResourceManager.GetString("WarningMultimode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error while saving data.
        /// </summary>
        public static string ErrorSaving {
            get {
                return ResourceManager.GetString("ErrorSaving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SD card is full.
        /// </summary>
        public static string ErrorSDCardFull {
            get {
                return ResourceManager.GetString("ErrorSDCardFull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid configuration.
        /// </summary>
        public static string ErrorInvalidConfig {
            get {
                return ResourceManager.GetString("ErrorInvalidConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fatal internal error.
        /// </summary>
        public static string ErrorFatalInternal {
            get {
                return ResourceManager.GetString("ErrorFatalInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device error:
        /// </summary>
        public static string ErrorMessageHeader {
            get {
                return ResourceManager.GetString("ErrorMessageHeader", resourceCulture);
            }
        }
    }
}
