namespace DordeVan.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings1 : global::System.Configuration.ApplicationSettingsBase {

        private static Settings1 defaultInstance = ((Settings1)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings1())));

        public static Settings1 Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppDir {
            get {
                return ((string)(this["AppDir"]));
            }
            set {
                this["AppDir"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RootDir {
            get {
                return ((string)(this["RootDir"]));
            }
            set {
                this["RootDir"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0")]
        public string Rev {
            get {
                return ((string)(this["Rev"]));
            }
            set {
                this["Rev"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CoInfo {
            get {
                return ((string)(this["CoInfo"]));
            }
            set {
                this["CoInfo"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tech {
            get {
                return ((string)(this["Tech"]));
            }
            set {
                this["Tech"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LabNumber {
            get {
                return ((string)(this["LabNumber"]));
            }
            set {
                this["LabNumber"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrevCustomer {
            get {
                return ((string)(this["PrevCustomer"]));
            }
            set {
                this["PrevCustomer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username {
            get {
                return ((string)(this["Username"]));
            }
            set {
                this["Username"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SnPassword {
            get {
                return ((string)(this["SnPassword"]));
            }
            set {
                this["SnPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("I2 EMMA Report")]
        public string PDFTitle {
            get {
                return ((string)(this["PDFTitle"]));
            }
            set {
                this["PDFTitle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("QA/QC Asphalt Mixture Test Results")]
        public string QAQCD {
            get {
                return ((string)(this["QAQCD"]));
            }
            set {
                this["QAQCD"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 27 Sieve Analysis of Fine and Coarse Aggregates")]
        public string AashtoT27D {
            get {
                return ((string)(this["AashtoT27D"]));
            }
            set {
                this["AashtoT27D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 30 Mechanical Analysis of Extracted Aggregate")]
        public string AashtoT30D {
            get {
                return ((string)(this["AashtoT30D"]));
            }
            set {
                this["AashtoT30D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 166 Bulk Specific Gravity (Gmb) of Compacted Asphalt Mixtures")]
        public string AashtoT166D {
            get {
                return ((string)(this["AashtoT166D"]));
            }
            set {
                this["AashtoT166D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 209 Theoretical Maximum Specific Gravity (Gmm) and Density")]
        public string AashtoT209D {
            get {
                return ((string)(this["AashtoT209D"]));
            }
            set {
                this["AashtoT209D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 255 Total Evaporable Moisture Content of Aggregate by Drying")]
        public string AashtoT255D {
            get {
                return ((string)(this["AashtoT255D"]));
            }
            set {
                this["AashtoT255D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 269 Percent Air Voids in Compacted Dense and Open Asphalt Mixtures")]
        public string AashtoT269D {
            get {
                return ((string)(this["AashtoT269D"]));
            }
            set {
                this["AashtoT269D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 308 Asphalt Binder Content by the Ignition Method")]
        public string AashtoT308D {
            get {
                return ((string)(this["AashtoT308D"]));
            }
            set {
                this["AashtoT308D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 329 Moisture Content of Asphalt Mixtures by Oven Method")]
        public string AashtoT329D {
            get {
                return ((string)(this["AashtoT329D"]));
            }
            set {
                this["AashtoT329D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AASHTO T 331 Bulk Specific Gravity (Gmb) Using Automatic Vacuum Sealing")]
        public string AashtoT331D {
            get {
                return ((string)(this["AashtoT331D"]));
            }
            set {
                this["AashtoT331D"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveCloud {
            get {
                return ((bool)(this["SaveCloud"]));
            }
            set {
                this["SaveCloud"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCumulative {
            get {
                return ((bool)(this["IsCumulative"]));
            }
            set {
                this["IsCumulative"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastSelectedTest {
            get {
                return ((int)(this["LastSelectedTest"]));
            }
            set {
                this["LastSelectedTest"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxPaths {
            get {
                return ((int)(this["MaxPaths"]));
            }
            set {
                this["MaxPaths"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("153791936")]
        public uint SieveCkBx {
            get {
                return ((uint)(this["SieveCkBx"]));
            }
            set {
                this["SieveCkBx"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8733/LeakTestWs.asmx")]
        public string ServiceUrl {
            get {
                return ((string)(this["ServiceUrl"]));
            }
            set {
                this["ServiceUrl"] = value;
            }
        }
    }
}
