namespace RenreNor.Core.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Errors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Errors() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RenreNor.Core.Properties.Errors", typeof(Errors).Assembly);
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
        
        internal static string ApplicationExists {
            get {
                return ResourceManager.GetString("ApplicationExists", resourceCulture);
            }
        }
        
        internal static string ApplicationNameRequired {
            get {
                return ResourceManager.GetString("ApplicationNameRequired", resourceCulture);
            }
        }
        
        internal static string ApplicationNotSpecified {
            get {
                return ResourceManager.GetString("ApplicationNotSpecified", resourceCulture);
            }
        }
        
        internal static string ApplicationRequired {
            get {
                return ResourceManager.GetString("ApplicationRequired", resourceCulture);
            }
        }
        
        internal static string AppNotFoundName {
            get {
                return ResourceManager.GetString("AppNotFoundName", resourceCulture);
            }
        }
        
        internal static string ASPNETAccountNoAccess {
            get {
                return ResourceManager.GetString("ASPNETAccountNoAccess", resourceCulture);
            }
        }
        
        internal static string BundleAlreadyExists {
            get {
                return ResourceManager.GetString("BundleAlreadyExists", resourceCulture);
            }
        }
        
        internal static string CompletionThresholdRequired {
            get {
                return ResourceManager.GetString("CompletionThresholdRequired", resourceCulture);
            }
        }
        
        internal static string CouldNotConnectDatabase {
            get {
                return ResourceManager.GetString("CouldNotConnectDatabase", resourceCulture);
            }
        }
        
        internal static string CouldNotConnectMySQL {
            get {
                return ResourceManager.GetString("CouldNotConnectMySQL", resourceCulture);
            }
        }
        
        internal static string CouldNotDetectFileType {
            get {
                return ResourceManager.GetString("CouldNotDetectFileType", resourceCulture);
            }
        }
        
        internal static string CouldNotLoadApplData {
            get {
                return ResourceManager.GetString("CouldNotLoadApplData", resourceCulture);
            }
        }
        
        internal static string CouldNotLoadTemplateData {
            get {
                return ResourceManager.GetString("CouldNotLoadTemplateData", resourceCulture);
            }
        }
        
        internal static string CouldNotReadBundle {
            get {
                return ResourceManager.GetString("CouldNotReadBundle", resourceCulture);
            }
        }
        
        internal static string DatabaseHostnameRequired {
            get {
                return ResourceManager.GetString("DatabaseHostnameRequired", resourceCulture);
            }
        }
        
        internal static string DatabaseNameRequired {
            get {
                return ResourceManager.GetString("DatabaseNameRequired", resourceCulture);
            }
        }
        
        internal static string DatabasePortRequired {
            get {
                return ResourceManager.GetString("DatabasePortRequired", resourceCulture);
            }
        }
        
        internal static string DatabaseTypeRequired {
            get {
                return ResourceManager.GetString("DatabaseTypeRequired", resourceCulture);
            }
        }
        
        internal static string DatabaseUsernameRequired {
            get {
                return ResourceManager.GetString("DatabaseUsernameRequired", resourceCulture);
            }
        }
        
        internal static string DefaultLanguageRequired {
            get {
                return ResourceManager.GetString("DefaultLanguageRequired", resourceCulture);
            }
        }
        
        internal static string DestinationLanguageRequired {
            get {
                return ResourceManager.GetString("DestinationLanguageRequired", resourceCulture);
            }
        }
        
        internal static string DifferentSourceDestinationLangsRequired {
            get {
                return ResourceManager.GetString("DifferentSourceDestinationLangsRequired", resourceCulture);
            }
        }
        
        internal static string DisplayNameRequired {
            get {
                return ResourceManager.GetString("DisplayNameRequired", resourceCulture);
            }
        }
        
        internal static string ElementFormatRequired {
            get {
                return ResourceManager.GetString("ElementFormatRequired", resourceCulture);
            }
        }
        
        internal static string ElementNameExists {
            get {
                return ResourceManager.GetString("ElementNameExists", resourceCulture);
            }
        }
        
        internal static string ElementNameNotBlank {
            get {
                return ResourceManager.GetString("ElementNameNotBlank", resourceCulture);
            }
        }
        
        internal static string ElementNameRequired {
            get {
                return ResourceManager.GetString("ElementNameRequired", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ErrorAddTranslationResourceNum {
            get {
                return ResourceManager.GetString("ErrorAddTranslationResourceNum", resourceCulture);
            }
        }
        
        internal static string ErrorCommunicateServerAborting {
            get {
                return ResourceManager.GetString("ErrorCommunicateServerAborting", resourceCulture);
            }
        }
        
        internal static string ErrorCreatingTables {
            get {
                return ResourceManager.GetString("ErrorCreatingTables", resourceCulture);
            }
        }
        
        internal static string ErrorDetails {
            get {
                return ResourceManager.GetString("ErrorDetails", resourceCulture);
            }
        }
        
        internal static string ErrorDetailsNotAvailable {
            get {
                return ResourceManager.GetString("ErrorDetailsNotAvailable", resourceCulture);
            }
        }
        
        internal static string ErrorLoading {
            get {
                return ResourceManager.GetString("ErrorLoading", resourceCulture);
            }
        }
        
        internal static string ErrorLoadingResource {
            get {
                return ResourceManager.GetString("ErrorLoadingResource", resourceCulture);
            }
        }
        
        internal static string ErrorneousConfiguration {
            get {
                return ResourceManager.GetString("ErrorneousConfiguration", resourceCulture);
            }
        }
        
        internal static string ErrorNumDescription {
            get {
                return ResourceManager.GetString("ErrorNumDescription", resourceCulture);
            }
        }
        
        internal static string ErrorParsingDesc {
            get {
                return ResourceManager.GetString("ErrorParsingDesc", resourceCulture);
            }
        }
        
        internal static string ErrorParsingResourceNumDesc {
            get {
                return ResourceManager.GetString("ErrorParsingResourceNumDesc", resourceCulture);
            }
        }
        
        internal static string ErrorReadingNumElements {
            get {
                return ResourceManager.GetString("ErrorReadingNumElements", resourceCulture);
            }
        }
        
        internal static string ErrorReadingRow {
            get {
                return ResourceManager.GetString("ErrorReadingRow", resourceCulture);
            }
        }
        
        internal static string ErrorsCausedReassignSkip {
            get {
                return ResourceManager.GetString("ErrorsCausedReassignSkip", resourceCulture);
            }
        }
        
        internal static string ErrorTranslatingResourceNumDesc {
            get {
                return ResourceManager.GetString("ErrorTranslatingResourceNumDesc", resourceCulture);
            }
        }
        
        internal static string FilenameFormatRequired {
            get {
                return ResourceManager.GetString("FilenameFormatRequired", resourceCulture);
            }
        }
        
        internal static string FileToRestoreRequired {
            get {
                return ResourceManager.GetString("FileToRestoreRequired", resourceCulture);
            }
        }
        
        internal static string FirefoxBundlesMissing {
            get {
                return ResourceManager.GetString("FirefoxBundlesMissing", resourceCulture);
            }
        }
        
        internal static string LangNotSupportedGoogle {
            get {
                return ResourceManager.GetString("LangNotSupportedGoogle", resourceCulture);
            }
        }
        
        internal static string LanguageAlreadyAdded {
            get {
                return ResourceManager.GetString("LanguageAlreadyAdded", resourceCulture);
            }
        }
        
        internal static string LanguageNotSupported {
            get {
                return ResourceManager.GetString("LanguageNotSupported", resourceCulture);
            }
        }
        
        internal static string LoadFileCacheFail {
            get {
                return ResourceManager.GetString("LoadFileCacheFail", resourceCulture);
            }
        }
        
        internal static string ManualWebConfig {
            get {
                return ResourceManager.GetString("ManualWebConfig", resourceCulture);
            }
        }
        
        internal static string NameRequired {
            get {
                return ResourceManager.GetString("NameRequired", resourceCulture);
            }
        }
        
        internal static string NameTooLongFmt {
            get {
                return ResourceManager.GetString("NameTooLongFmt", resourceCulture);
            }
        }
        
        internal static string NoDbCredentials {
            get {
                return ResourceManager.GetString("NoDbCredentials", resourceCulture);
            }
        }
        
        internal static string NoFileSpecified {
            get {
                return ResourceManager.GetString("NoFileSpecified", resourceCulture);
            }
        }
        
        internal static string NoLangsFoundAppName {
            get {
                return ResourceManager.GetString("NoLangsFoundAppName", resourceCulture);
            }
        }
        
        internal static string OneApplicationSelectedRequired {
            get {
                return ResourceManager.GetString("OneApplicationSelectedRequired", resourceCulture);
            }
        }
        
        internal static string OneBundleRequired {
            get {
                return ResourceManager.GetString("OneBundleRequired", resourceCulture);
            }
        }
        
        internal static string OneLanguageSelectedRequired {
            get {
                return ResourceManager.GetString("OneLanguageSelectedRequired", resourceCulture);
            }
        }
        
        internal static string OutputFormatRequired {
            get {
                return ResourceManager.GetString("OutputFormatRequired", resourceCulture);
            }
        }
        
        internal static string PasswordRequired {
            get {
                return ResourceManager.GetString("PasswordRequired", resourceCulture);
            }
        }
        
        internal static string QueuingFailedForResourceNum {
            get {
                return ResourceManager.GetString("QueuingFailedForResourceNum", resourceCulture);
            }
        }
        
        internal static string RBTNotSupported {
            get {
                return ResourceManager.GetString("RBTNotSupported", resourceCulture);
            }
        }
        
        internal static string ResourceInUseError {
            get {
                return ResourceManager.GetString("ResourceInUseError", resourceCulture);
            }
        }
        
        internal static string SessionExpired {
            get {
                return ResourceManager.GetString("SessionExpired", resourceCulture);
            }
        }
        
        internal static string SourceLanguageRequired {
            get {
                return ResourceManager.GetString("SourceLanguageRequired", resourceCulture);
            }
        }
        
        internal static string SQLiteDbNotSpecifiedOrFound {
            get {
                return ResourceManager.GetString("SQLiteDbNotSpecifiedOrFound", resourceCulture);
            }
        }
        
        internal static string StringWrongLengthFmt {
            get {
                return ResourceManager.GetString("StringWrongLengthFmt", resourceCulture);
            }
        }
        
        internal static string TemplateAlreadyExists {
            get {
                return ResourceManager.GetString("TemplateAlreadyExists", resourceCulture);
            }
        }
        
        internal static string TemplateNameRequired {
            get {
                return ResourceManager.GetString("TemplateNameRequired", resourceCulture);
            }
        }
        
        internal static string TemplateNotFoundName {
            get {
                return ResourceManager.GetString("TemplateNotFoundName", resourceCulture);
            }
        }
        
        internal static string TranslationMergeFailedDetails {
            get {
                return ResourceManager.GetString("TranslationMergeFailedDetails", resourceCulture);
            }
        }
        
        internal static string TranslationReassignFailDetails {
            get {
                return ResourceManager.GetString("TranslationReassignFailDetails", resourceCulture);
            }
        }
        
        internal static string UnsupportedFileType {
            get {
                return ResourceManager.GetString("UnsupportedFileType", resourceCulture);
            }
        }
        
        internal static string UserAlreadyExists {
            get {
                return ResourceManager.GetString("UserAlreadyExists", resourceCulture);
            }
        }
        
        internal static string UsernameRequired {
            get {
                return ResourceManager.GetString("UsernameRequired", resourceCulture);
            }
        }
    }
}
