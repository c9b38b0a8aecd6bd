namespace OctoIsBusyApp.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OctoIsBusyApp.Properties.Strings", typeof(Strings).Assembly);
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

        internal static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }

        internal static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        internal static string ButtonClose {
            get {
                return ResourceManager.GetString("ButtonClose", resourceCulture);
            }
        }

        internal static string ButtonDownload {
            get {
                return ResourceManager.GetString("ButtonDownload", resourceCulture);
            }
        }

        internal static string ButtonMaximum {
            get {
                return ResourceManager.GetString("ButtonMaximum", resourceCulture);
            }
        }

        internal static string ButtonMinimum {
            get {
                return ResourceManager.GetString("ButtonMinimum", resourceCulture);
            }
        }

        internal static string ButtonOk {
            get {
                return ResourceManager.GetString("ButtonOk", resourceCulture);
            }
        }

        internal static string ButtonRefresh {
            get {
                return ResourceManager.GetString("ButtonRefresh", resourceCulture);
            }
        }

        internal static string ButtonUpdate {
            get {
                return ResourceManager.GetString("ButtonUpdate", resourceCulture);
            }
        }

        internal static string ButtonWatch {
            get {
                return ResourceManager.GetString("ButtonWatch", resourceCulture);
            }
        }

        internal static string ButtonWebaccount {
            get {
                return ResourceManager.GetString("ButtonWebaccount", resourceCulture);
            }
        }

        internal static string MsgAlipayInitFailed {
            get {
                return ResourceManager.GetString("MsgAlipayInitFailed", resourceCulture);
            }
        }

        internal static string MsgPathRequired {
            get {
                return ResourceManager.GetString("MsgPathRequired", resourceCulture);
            }
        }

        internal static string MsgTabQuotaExceeded {
            get {
                return ResourceManager.GetString("MsgTabQuotaExceeded", resourceCulture);
            }
        }

        internal static string MsgTaskAdded {
            get {
                return ResourceManager.GetString("MsgTaskAdded", resourceCulture);
            }
        }

        internal static string MsgTaskNoMediaDetected {
            get {
                return ResourceManager.GetString("MsgTaskNoMediaDetected", resourceCulture);
            }
        }

        internal static string MsgTaskProLimited {
            get {
                return ResourceManager.GetString("MsgTaskProLimited", resourceCulture);
            }
        }

        internal static string MsgTaskQuotaExceeded {
            get {
                return ResourceManager.GetString("MsgTaskQuotaExceeded", resourceCulture);
            }
        }

        internal static string Startup {
            get {
                return ResourceManager.GetString("Startup", resourceCulture);
            }
        }

        internal static string TextAccountName {
            get {
                return ResourceManager.GetString("TextAccountName", resourceCulture);
            }
        }

        internal static string TextNewPage {
            get {
                return ResourceManager.GetString("TextNewPage", resourceCulture);
            }
        }

        internal static string TextSelectFolder {
            get {
                return ResourceManager.GetString("TextSelectFolder", resourceCulture);
            }
        }

        internal static string TextUntitled {
            get {
                return ResourceManager.GetString("TextUntitled", resourceCulture);
            }
        }

        internal static string TextUpgradeToPro {
            get {
                return ResourceManager.GetString("TextUpgradeToPro", resourceCulture);
            }
        }
    }
}
