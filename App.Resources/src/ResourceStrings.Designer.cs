namespace App.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von einem Tool automatisch generiert.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed class ResourceStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        public static global::System.Resources.ResourceManager GetResourceManager() {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(Localizer.lc(-201600007), typeof(ResourceStrings).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen mit Hilfe dieser stark typisierten Ressourcenklasse.
        /// </summary>
        public static global::System.Globalization.CultureInfo GetCulture() {
            return resourceCulture;
        }
        
        public static void SetCulture(global::System.Globalization.CultureInfo culture) {
            resourceCulture = culture;
        }
        
        public static string Text001 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201600014), resourceCulture);
            }
        }
        
        public static string Text002 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201600038), resourceCulture);
            }
        }
        
        public static string Text003 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201600072), resourceCulture);
            }
        }
        
        public static string Text004 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201600090), resourceCulture);
            }
        }
        
        public static string Text005 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201600116), resourceCulture);
            }
        }
        
        public static string GetText006() {
            return GetResourceManager().GetString(Localizer.lc(-201597830), resourceCulture);
        }
        
        public static string GetText007() {
            return GetResourceManager().GetString(Localizer.lc(-201597878), resourceCulture);
        }
        
        public static string GetText008() {
            return GetResourceManager().GetString(Localizer.lc(-201597911), resourceCulture);
        }
        
        public static string Text009 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597951), resourceCulture);
            }
        }
        
        public static string GetText010() {
            return GetResourceManager().GetString(Localizer.lc(-201597710), resourceCulture);
        }
        
        public static string Text011 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597784), resourceCulture);
            }
        }
        
        public static string Text012 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597808), resourceCulture);
            }
        }
        
        public static string Text013 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597587), resourceCulture);
            }
        }
        
        public static string Text014 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597613), resourceCulture);
            }
        }
        
        public static string Text015 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597648), resourceCulture);
            }
        }
        
        public static string Text016 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597679), resourceCulture);
            }
        }
        
        public static string Text017 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597451), resourceCulture);
            }
        }
        
        public static string GetText018() {
            return GetResourceManager().GetString(Localizer.lc(-201597480), resourceCulture);
        }
        
        public static string GetText019() {
            return GetResourceManager().GetString(Localizer.lc(-201597506), resourceCulture);
        }
        
        public static string GetText020() {
            return GetResourceManager().GetString(Localizer.lc(-201597538), resourceCulture);
        }
        
        public static string GetText021() {
            return GetResourceManager().GetString(Localizer.lc(-201597316), resourceCulture);
        }
        
        public static string Text022 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597348), resourceCulture);
            }
        }
        
        public static string Text023 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597374), resourceCulture);
            }
        }
        
        public static string Text024 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597405), resourceCulture);
            }
        }
        
        public static string Text025 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597436), resourceCulture);
            }
        }
        
        public static string Text026 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597215), resourceCulture);
            }
        }
        
        public static string Text027 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597237), resourceCulture);
            }
        }
        
        public static string Text028 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597273), resourceCulture);
            }
        }
        
        public static string Text029 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597312), resourceCulture);
            }
        }
        
        public static string Text030 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597086), resourceCulture);
            }
        }
        
        public static string Text031 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597124), resourceCulture);
            }
        }
        
        public static string Text032 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597148), resourceCulture);
            }
        }
        
        public static string Text033 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597166), resourceCulture);
            }
        }
        
        public static string Text034 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596947), resourceCulture);
            }
        }
        
        public static string Text035 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596983), resourceCulture);
            }
        }
        
        public static string Text036 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597013), resourceCulture);
            }
        }
        
        public static string Text037 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201597052), resourceCulture);
            }
        }
        
        public static string Text038 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598867), resourceCulture);
            }
        }
        
        public static string Text039 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598885), resourceCulture);
            }
        }
        
        public static string GetText040() {
            return GetResourceManager().GetString(Localizer.lc(-201598924), resourceCulture);
        }
        
        public static string Text041 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598950), resourceCulture);
            }
        }
        
        public static string Text042 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598724), resourceCulture);
            }
        }
        
        public static string Text043 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598756), resourceCulture);
            }
        }
        
        public static string Text044 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598798), resourceCulture);
            }
        }
        
        public static string GetText045() {
            return GetResourceManager().GetString(Localizer.lc(-201598824), resourceCulture);
        }
        
        public static string GetText046() {
            return GetResourceManager().GetString(Localizer.lc(-201598602), resourceCulture);
        }
        
        public static string Text047 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598664), resourceCulture);
            }
        }
        
        public static string Text048 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598485), resourceCulture);
            }
        }
        
        public static string Text049 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598532), resourceCulture);
            }
        }
        
        public static string GetText050() {
            return GetResourceManager().GetString(Localizer.lc(-201598555), resourceCulture);
        }
        
        public static string Text051 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598585), resourceCulture);
            }
        }
        
        public static string GetText052() {
            return GetResourceManager().GetString(Localizer.lc(-201598354), resourceCulture);
        }
        
        public static string GetText053() {
            return GetResourceManager().GetString(Localizer.lc(-201598210), resourceCulture);
        }
        
        public static string GetText054() {
            return GetResourceManager().GetString(Localizer.lc(-201598327), resourceCulture);
        }
        
        public static string GetText055() {
            return GetResourceManager().GetString(Localizer.lc(-201598198), resourceCulture);
        }
        
        public static string Text056 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201598074), resourceCulture);
            }
        }
        
        public static string GetText057() {
            return GetResourceManager().GetString(Localizer.lc(-201595817), resourceCulture);
        }
        
        public static string Text058 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595876), resourceCulture);
            }
        }
        
        public static string GetText059() {
            return GetResourceManager().GetString(Localizer.lc(-201595897), resourceCulture);
        }
        
        public static string Text060 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595678), resourceCulture);
            }
        }
        
        public static string Text061 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595531), resourceCulture);
            }
        }
        
        public static string Text062 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595563), resourceCulture);
            }
        }
        
        public static string GetText063() {
            return GetResourceManager().GetString(Localizer.lc(-201595607), resourceCulture);
        }
        
        public static string GetText064() {
            return GetResourceManager().GetString(Localizer.lc(-201595398), resourceCulture);
        }
        
        public static string Text065 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595421), resourceCulture);
            }
        }
        
        public static string Text066 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595473), resourceCulture);
            }
        }
        
        public static string GetText067() {
            return GetResourceManager().GetString(Localizer.lc(-201595507), resourceCulture);
        }
        
        public static string Text068 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595372), resourceCulture);
            }
        }
        
        public static string Text069 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595389), resourceCulture);
            }
        }
        
        public static string Text070 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595154), resourceCulture);
            }
        }
        
        public static string Text071 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595174), resourceCulture);
            }
        }
        
        public static string Text072 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595198), resourceCulture);
            }
        }
        
        public static string Text073 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595232), resourceCulture);
            }
        }
        
        public static string Text074 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595010), resourceCulture);
            }
        }
        
        public static string Text075 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595052), resourceCulture);
            }
        }
        
        public static string Text076 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595099), resourceCulture);
            }
        }
        
        public static string Text077 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594882), resourceCulture);
            }
        }
        
        public static string Text078 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594931), resourceCulture);
            }
        }
        
        public static string Text079 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594965), resourceCulture);
            }
        }
        
        public static string Text080 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595004), resourceCulture);
            }
        }
        
        public static string Text081 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596814), resourceCulture);
            }
        }
        
        public static string Text082 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596836), resourceCulture);
            }
        }
        
        public static string Text083 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596859), resourceCulture);
            }
        }
        
        public static string Text084 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596879), resourceCulture);
            }
        }
        
        public static string GetText085() {
            return GetResourceManager().GetString(Localizer.lc(-201596897), resourceCulture);
        }
        
        public static string GetText086() {
            return GetResourceManager().GetString(Localizer.lc(-201596921), resourceCulture);
        }
        
        public static string GetText087() {
            return GetResourceManager().GetString(Localizer.lc(-201596685), resourceCulture);
        }
        
        public static string Text088 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596711), resourceCulture);
            }
        }
        
        public static string Text089 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596726), resourceCulture);
            }
        }
        
        public static string Text090 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596742), resourceCulture);
            }
        }
        
        public static string Text091 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596763), resourceCulture);
            }
        }
        
        public static string Text092 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596780), resourceCulture);
            }
        }
        
        public static string Text093 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596548), resourceCulture);
            }
        }
        
        public static string GetText094() {
            return GetResourceManager().GetString(Localizer.lc(-201596562), resourceCulture);
        }
        
        public static string Text095 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596591), resourceCulture);
            }
        }
        
        public static string GetText096() {
            return GetResourceManager().GetString(Localizer.lc(-201596610), resourceCulture);
        }
        
        public static string Text097 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596632), resourceCulture);
            }
        }
        
        public static string GetText098() {
            return GetResourceManager().GetString(Localizer.lc(-201596646), resourceCulture);
        }
        
        public static string GetText099() {
            return GetResourceManager().GetString(Localizer.lc(-201596473), resourceCulture);
        }
        
        public static string GetText100() {
            return GetResourceManager().GetString(Localizer.lc(-201596504), resourceCulture);
        }
        
        public static string GetText101() {
            return GetResourceManager().GetString(Localizer.lc(-201596532), resourceCulture);
        }
        
        public static string GetText102() {
            return GetResourceManager().GetString(Localizer.lc(-201596301), resourceCulture);
        }
        
        public static string GetText103() {
            return GetResourceManager().GetString(Localizer.lc(-201596335), resourceCulture);
        }
        
        public static string GetText104() {
            return GetResourceManager().GetString(Localizer.lc(-201596364), resourceCulture);
        }
        
        public static string Text105 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596390), resourceCulture);
            }
        }
        
        public static string Text106 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596416), resourceCulture);
            }
        }
        
        public static string Text107 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596180), resourceCulture);
            }
        }
        
        public static string GetText108() {
            return GetResourceManager().GetString(Localizer.lc(-201596197), resourceCulture);
        }
        
        public static string Text109 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596214), resourceCulture);
            }
        }
        
        public static string Text110 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596270), resourceCulture);
            }
        }
        
        public static string Text111 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596057), resourceCulture);
            }
        }
        
        public static string Text112 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596116), resourceCulture);
            }
        }
        
        public static string Text113 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596147), resourceCulture);
            }
        }
        
        public static string Text114 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595923), resourceCulture);
            }
        }
        
        public static string Text115 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595954), resourceCulture);
            }
        }
        
        public static string Text116 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201595983), resourceCulture);
            }
        }
        
        public static string Text117 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201596018), resourceCulture);
            }
        }
        
        public static string Text118 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593744), resourceCulture);
            }
        }
        
        public static string Text119 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593757), resourceCulture);
            }
        }
        
        public static string Text120 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593787), resourceCulture);
            }
        }
        
        public static string Text121 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593806), resourceCulture);
            }
        }
        
        public static string Text122 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593822), resourceCulture);
            }
        }
        
        public static string Text123 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593838), resourceCulture);
            }
        }
        
        public static string Text124 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593604), resourceCulture);
            }
        }
        
        public static string Text125 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593626), resourceCulture);
            }
        }
        
        public static string Text126 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593641), resourceCulture);
            }
        }
        
        public static string Text127 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593657), resourceCulture);
            }
        }
        
        public static string Text128 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593673), resourceCulture);
            }
        }
        
        public static string Text129 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593692), resourceCulture);
            }
        }
        
        public static string Text130 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593716), resourceCulture);
            }
        }
        
        public static string Text131 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593476), resourceCulture);
            }
        }
        
        public static string Text132 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593495), resourceCulture);
            }
        }
        
        public static string Text133 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593511), resourceCulture);
            }
        }
        
        public static string Text134 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593527), resourceCulture);
            }
        }
        
        public static string Text135 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593542), resourceCulture);
            }
        }
        
        public static string Text136 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593563), resourceCulture);
            }
        }
        
        public static string Text137 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593579), resourceCulture);
            }
        }
        
        public static string Text138 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593597), resourceCulture);
            }
        }
        
        public static string Text139 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593366), resourceCulture);
            }
        }
        
        public static string Text140 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593394), resourceCulture);
            }
        }
        
        public static string Text141 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593424), resourceCulture);
            }
        }
        
        public static string Text142 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593442), resourceCulture);
            }
        }
        
        public static string GetText143() {
            return GetResourceManager().GetString(Localizer.lc(-201593219), resourceCulture);
        }
        
        public static string Text144 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593261), resourceCulture);
            }
        }
        
        public static string Text145 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593296), resourceCulture);
            }
        }
        
        public static string Text146 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593324), resourceCulture);
            }
        }
        
        public static string GetText147() {
            return GetResourceManager().GetString(Localizer.lc(-201593102), resourceCulture);
        }
        
        public static string Text148 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593145), resourceCulture);
            }
        }
        
        public static string Text149 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593180), resourceCulture);
            }
        }
        
        public static string GetText150() {
            return GetResourceManager().GetString(Localizer.lc(-201593204), resourceCulture);
        }
        
        public static string GetText151() {
            return GetResourceManager().GetString(Localizer.lc(-201592996), resourceCulture);
        }
        
        public static string Text152 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593043), resourceCulture);
            }
        }
        
        public static string Text153 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201593065), resourceCulture);
            }
        }
        
        public static string GetText154() {
            return GetResourceManager().GetString(Localizer.lc(-201592834), resourceCulture);
        }
        
        public static string Text155 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592918), resourceCulture);
            }
        }
        
        public static string Text156 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592960), resourceCulture);
            }
        }
        
        public static string Text157 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594822), resourceCulture);
            }
        }
        
        public static string Text158 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594845), resourceCulture);
            }
        }
        
        public static string Text159 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594879), resourceCulture);
            }
        }
        
        public static string Text160 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594655), resourceCulture);
            }
        }
        
        public static string Text161 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594673), resourceCulture);
            }
        }
        
        public static string Text162 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594712), resourceCulture);
            }
        }
        
        public static string Text163 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594735), resourceCulture);
            }
        }
        
        public static string Text164 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594512), resourceCulture);
            }
        }
        
        public static string Text165 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594533), resourceCulture);
            }
        }
        
        public static string Text166 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594557), resourceCulture);
            }
        }
        
        public static string Text167 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594585), resourceCulture);
            }
        }
        
        public static string GetText168() {
            return GetResourceManager().GetString(Localizer.lc(-201594622), resourceCulture);
        }
        
        public static string GetText169() {
            return GetResourceManager().GetString(Localizer.lc(-201594439), resourceCulture);
        }
        
        public static string GetText170() {
            return GetResourceManager().GetString(Localizer.lc(-201594464), resourceCulture);
        }
        
        public static string GetText171() {
            return GetResourceManager().GetString(Localizer.lc(-201594248), resourceCulture);
        }
        
        public static string Text172 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594301), resourceCulture);
            }
        }
        
        public static string GetText173() {
            return GetResourceManager().GetString(Localizer.lc(-201594331), resourceCulture);
        }
        
        public static string GetText174() {
            return GetResourceManager().GetString(Localizer.lc(-201594356), resourceCulture);
        }
        
        public static string Text175 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594124), resourceCulture);
            }
        }
        
        public static string GetText176() {
            return GetResourceManager().GetString(Localizer.lc(-201594145), resourceCulture);
        }
        
        public static string Text177 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594174), resourceCulture);
            }
        }
        
        public static string Text178 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594209), resourceCulture);
            }
        }
        
        public static string GetText179() {
            return GetResourceManager().GetString(Localizer.lc(-201593991), resourceCulture);
        }
        
        public static string Text180 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201594010), resourceCulture);
            }
        }
        
        public static string GetText181() {
            return GetResourceManager().GetString(Localizer.lc(-201594037), resourceCulture);
        }
        
        public static string GetText182() {
            return GetResourceManager().GetString(Localizer.lc(-201594096), resourceCulture);
        }
        
        public static string GetText183() {
            return GetResourceManager().GetString(Localizer.lc(-201593867), resourceCulture);
        }
        
        public static string GetText184() {
            return GetResourceManager().GetString(Localizer.lc(-201593899), resourceCulture);
        }
        
        public static string GetText185() {
            return GetResourceManager().GetString(Localizer.lc(-201593922), resourceCulture);
        }
        
        public static string GetText186() {
            return GetResourceManager().GetString(Localizer.lc(-201593951), resourceCulture);
        }
        
        public static string GetText187() {
            return GetResourceManager().GetString(Localizer.lc(-201593978), resourceCulture);
        }
        
        public static string GetText188() {
            return GetResourceManager().GetString(Localizer.lc(-201591710), resourceCulture);
        }
        
        public static string GetText189() {
            return GetResourceManager().GetString(Localizer.lc(-201591760), resourceCulture);
        }
        
        public static string GetText190() {
            return GetResourceManager().GetString(Localizer.lc(-201591790), resourceCulture);
        }
        
        public static string GetText191() {
            return GetResourceManager().GetString(Localizer.lc(-201591572), resourceCulture);
        }
        
        public static string GetText192() {
            return GetResourceManager().GetString(Localizer.lc(-201591598), resourceCulture);
        }
        
        public static string GetText193() {
            return GetResourceManager().GetString(Localizer.lc(-201591668), resourceCulture);
        }
        
        public static string GetText194() {
            return GetResourceManager().GetString(Localizer.lc(-201591451), resourceCulture);
        }
        
        public static string GetText195() {
            return GetResourceManager().GetString(Localizer.lc(-201591482), resourceCulture);
        }
        
        public static string GetText196() {
            return GetResourceManager().GetString(Localizer.lc(-201591298), resourceCulture);
        }
        
        public static string GetText197() {
            return GetResourceManager().GetString(Localizer.lc(-201591346), resourceCulture);
        }
        
        public static string GetText198() {
            return GetResourceManager().GetString(Localizer.lc(-201591406), resourceCulture);
        }
        
        public static string Text199 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201591212), resourceCulture);
            }
        }
        
        public static string Text200 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201591245), resourceCulture);
            }
        }
        
        public static string Text201 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201591285), resourceCulture);
            }
        }
        
        public static string Text202 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201591158), resourceCulture);
            }
        }
        
        public static string GetText203() {
            return GetResourceManager().GetString(Localizer.lc(-201590938), resourceCulture);
        }
        
        public static string GetText204() {
            return GetResourceManager().GetString(Localizer.lc(-201590983), resourceCulture);
        }
        
        public static string GetText205() {
            return GetResourceManager().GetString(Localizer.lc(-201591027), resourceCulture);
        }
        
        public static string GetText206() {
            return GetResourceManager().GetString(Localizer.lc(-201590811), resourceCulture);
        }
        
        public static string Text207 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590862), resourceCulture);
            }
        }
        
        public static string Text208 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590897), resourceCulture);
            }
        }
        
        public static string Text209 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592722), resourceCulture);
            }
        }
        
        public static string Text210 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592760), resourceCulture);
            }
        }
        
        public static string Text211 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592781), resourceCulture);
            }
        }
        
        public static string GetText212() {
            return GetResourceManager().GetString(Localizer.lc(-201592819), resourceCulture);
        }
        
        public static string GetText213() {
            return GetResourceManager().GetString(Localizer.lc(-201592601), resourceCulture);
        }
        
        public static string GetText214() {
            return GetResourceManager().GetString(Localizer.lc(-201592645), resourceCulture);
        }
        
        public static string GetText215() {
            return GetResourceManager().GetString(Localizer.lc(-201592501), resourceCulture);
        }
        
        public static string GetText216() {
            return GetResourceManager().GetString(Localizer.lc(-201592332), resourceCulture);
        }
        
        public static string GetText217() {
            return GetResourceManager().GetString(Localizer.lc(-201592370), resourceCulture);
        }
        
        public static string GetText218() {
            return GetResourceManager().GetString(Localizer.lc(-201592414), resourceCulture);
        }
        
        public static string GetText219() {
            return GetResourceManager().GetString(Localizer.lc(-201592194), resourceCulture);
        }
        
        public static string Text220 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592320), resourceCulture);
            }
        }
        
        public static string GetText221() {
            return GetResourceManager().GetString(Localizer.lc(-201592122), resourceCulture);
        }
        
        public static string Text222 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201592181), resourceCulture);
            }
        }
        
        public static string Text223 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201591964), resourceCulture);
            }
        }
        
        public static string GetText224() {
            return GetResourceManager().GetString(Localizer.lc(-201592035), resourceCulture);
        }
        
        public static string GetText225() {
            return GetResourceManager().GetString(Localizer.lc(-201591818), resourceCulture);
        }
        
        public static string GetText226() {
            return GetResourceManager().GetString(Localizer.lc(-201591842), resourceCulture);
        }
        
        public static string GetText227() {
            return GetResourceManager().GetString(Localizer.lc(-201591869), resourceCulture);
        }
        
        public static string GetText228() {
            return GetResourceManager().GetString(Localizer.lc(-201591890), resourceCulture);
        }
        
        public static string Text229 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589637), resourceCulture);
            }
        }
        
        public static string Text230 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589684), resourceCulture);
            }
        }
        
        public static string GetText231() {
            return GetResourceManager().GetString(Localizer.lc(-201589734), resourceCulture);
        }
        
        public static string GetText232() {
            return GetResourceManager().GetString(Localizer.lc(-201589754), resourceCulture);
        }
        
        public static string GetText233() {
            return GetResourceManager().GetString(Localizer.lc(-201589520), resourceCulture);
        }
        
        public static string GetText234() {
            return GetResourceManager().GetString(Localizer.lc(-201589571), resourceCulture);
        }
        
        public static string GetText235() {
            return GetResourceManager().GetString(Localizer.lc(-201589619), resourceCulture);
        }
        
        public static string GetText236() {
            return GetResourceManager().GetString(Localizer.lc(-201589411), resourceCulture);
        }
        
        public static string GetText237() {
            return GetResourceManager().GetString(Localizer.lc(-201589472), resourceCulture);
        }
        
        public static string GetText238() {
            return GetResourceManager().GetString(Localizer.lc(-201589283), resourceCulture);
        }
        
        public static string Text239 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589350), resourceCulture);
            }
        }
        
        public static string Text240 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589126), resourceCulture);
            }
        }
        
        public static string Text241 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589163), resourceCulture);
            }
        }
        
        public static string Text242 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589200), resourceCulture);
            }
        }
        
        public static string Text243 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589232), resourceCulture);
            }
        }
        
        public static string Text244 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589013), resourceCulture);
            }
        }
        
        public static string Text245 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589048), resourceCulture);
            }
        }
        
        public static string Text246 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589088), resourceCulture);
            }
        }
        
        public static string Text247 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588866), resourceCulture);
            }
        }
        
        public static string Text248 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588906), resourceCulture);
            }
        }
        
        public static string Text249 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588952), resourceCulture);
            }
        }
        
        public static string Text250 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588978), resourceCulture);
            }
        }
        
        public static string Text251 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588764), resourceCulture);
            }
        }
        
        public static string Text252 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588787), resourceCulture);
            }
        }
        
        public static string Text253 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201588845), resourceCulture);
            }
        }
        
        public static string GetText254() {
            return GetResourceManager().GetString(Localizer.lc(-201590674), resourceCulture);
        }
        
        public static string GetText255() {
            return GetResourceManager().GetString(Localizer.lc(-201590709), resourceCulture);
        }
        
        public static string Text256 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590735), resourceCulture);
            }
        }
        
        public static string GetText257() {
            return GetResourceManager().GetString(Localizer.lc(-201590767), resourceCulture);
        }
        
        public static string Text258 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590543), resourceCulture);
            }
        }
        
        public static string Text259 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590571), resourceCulture);
            }
        }
        
        public static string GetText260() {
            return GetResourceManager().GetString(Localizer.lc(-201590615), resourceCulture);
        }
        
        public static string Text261 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590440), resourceCulture);
            }
        }
        
        public static string Text262 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590458), resourceCulture);
            }
        }
        
        public static string Text263 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590484), resourceCulture);
            }
        }
        
        public static string Text264 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590515), resourceCulture);
            }
        }
        
        public static string Text265 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590292), resourceCulture);
            }
        }
        
        public static string Text266 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590377), resourceCulture);
            }
        }
        
        public static string Text267 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590148), resourceCulture);
            }
        }
        
        public static string Text268 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590261), resourceCulture);
            }
        }
        
        public static string GetText269() {
            return GetResourceManager().GetString(Localizer.lc(-201590036), resourceCulture);
        }
        
        public static string Text270 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590064), resourceCulture);
            }
        }
        
        public static string Text271 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590090), resourceCulture);
            }
        }
        
        public static string Text272 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201590114), resourceCulture);
            }
        }
        
        public static string GetText273() {
            return GetResourceManager().GetString(Localizer.lc(-201589889), resourceCulture);
        }
        
        public static string GetText274() {
            return GetResourceManager().GetString(Localizer.lc(-201589995), resourceCulture);
        }
        
        public static string Text275 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201589771), resourceCulture);
            }
        }
        
        public static string GetText276() {
            return GetResourceManager().GetString(Localizer.lc(-201589791), resourceCulture);
        }
        
        public static string GetText277() {
            return GetResourceManager().GetString(Localizer.lc(-201589856), resourceCulture);
        }
        
        public static string GetText278() {
            return GetResourceManager().GetString(Localizer.lc(-201620354), resourceCulture);
        }
        
        public static string GetText279() {
            return GetResourceManager().GetString(Localizer.lc(-201620396), resourceCulture);
        }
        
        public static string GetText280() {
            return GetResourceManager().GetString(Localizer.lc(-201620425), resourceCulture);
        }
        
        public static string GetText281() {
            return GetResourceManager().GetString(Localizer.lc(-201620455), resourceCulture);
        }
        
        public static string GetText282() {
            return GetResourceManager().GetString(Localizer.lc(-201620227), resourceCulture);
        }
        
        public static string Text283 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620257), resourceCulture);
            }
        }
        
        public static string Text284 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620281), resourceCulture);
            }
        }
        
        public static string Text285 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620325), resourceCulture);
            }
        }
        
        public static string Text286 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620113), resourceCulture);
            }
        }
        
        public static string Text287 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620160), resourceCulture);
            }
        }
        
        public static string Text288 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620204), resourceCulture);
            }
        }
        
        public static string Text289 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619992), resourceCulture);
            }
        }
        
        public static string Text290 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620022), resourceCulture);
            }
        }
        
        public static string Text291 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620054), resourceCulture);
            }
        }
        
        public static string Text292 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201620090), resourceCulture);
            }
        }
        
        public static string Text293 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619864), resourceCulture);
            }
        }
        
        public static string Text294 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619886), resourceCulture);
            }
        }
        
        public static string Text295 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619913), resourceCulture);
            }
        }
        
        public static string Text296 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619937), resourceCulture);
            }
        }
        
        public static string Text297 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619728), resourceCulture);
            }
        }
        
        public static string Text298 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619788), resourceCulture);
            }
        }
        
        public static string Text299 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619621), resourceCulture);
            }
        }
        
        public static string Text300 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619655), resourceCulture);
            }
        }
        
        public static string Text301 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619682), resourceCulture);
            }
        }
        
        public static string Text302 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619464), resourceCulture);
            }
        }
        
        public static string Text303 {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201619539), resourceCulture);
            }
        }
        
        public static string GetText304() {
            return GetResourceManager().GetString(Localizer.lc(-201621378), resourceCulture);
        }
        
        public static string GetText305() {
            return GetResourceManager().GetString(Localizer.lc(-201621394), resourceCulture);
        }
        
        public static string GetText306() {
            return GetResourceManager().GetString(Localizer.lc(-201621421), resourceCulture);
        }
        
        public static string GetText307() {
            return GetResourceManager().GetString(Localizer.lc(-201621437), resourceCulture);
        }
        
        public static string GetText308() {
            return GetResourceManager().GetString(Localizer.lc(-201621468), resourceCulture);
        }
        
        public static string GetText309() {
            return GetResourceManager().GetString(Localizer.lc(-201621487), resourceCulture);
        }
        
        public static string GetText310() {
            return GetResourceManager().GetString(Localizer.lc(-201621278), resourceCulture);
        }
        
        public static string GetText311() {
            return GetResourceManager().GetString(Localizer.lc(-201621309), resourceCulture);
        }
        
        public static string No {
            get {
                return GetResourceManager().GetString(Localizer.lc(-201621512), resourceCulture);
            }
        }
    }
}
