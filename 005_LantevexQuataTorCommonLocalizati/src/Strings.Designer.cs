namespace Lantevex.QuataTor.Common.Localization {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lantevex.QuataTor.Common.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        public static string AbortButton {
            get {
                return ResourceManager.GetString("AbortButton", resourceCulture);
            }
        }
        
        public static string AboutButton {
            get {
                return ResourceManager.GetString("AboutButton", resourceCulture);
            }
        }
        
        public static string AboutButtonTooltip {
            get {
                return ResourceManager.GetString("AboutButtonTooltip", resourceCulture);
            }
        }
        
        public static string AboutDialogTitle {
            get {
                return ResourceManager.GetString("AboutDialogTitle", resourceCulture);
            }
        }
        
        public static string AboutEmailLabel {
            get {
                return ResourceManager.GetString("AboutEmailLabel", resourceCulture);
            }
        }
        
        public static string AboutLegalNotice {
            get {
                return ResourceManager.GetString("AboutLegalNotice", resourceCulture);
            }
        }
        
        public static string AboutWebsiteLabel {
            get {
                return ResourceManager.GetString("AboutWebsiteLabel", resourceCulture);
            }
        }
        
        public static string AccessRightsAdmin {
            get {
                return ResourceManager.GetString("AccessRightsAdmin", resourceCulture);
            }
        }
        
        public static string AccessRightsLabel {
            get {
                return ResourceManager.GetString("AccessRightsLabel", resourceCulture);
            }
        }
        
        public static string AccessRightsReadOnly {
            get {
                return ResourceManager.GetString("AccessRightsReadOnly", resourceCulture);
            }
        }
        
        public static string AccessRightsReadWrite {
            get {
                return ResourceManager.GetString("AccessRightsReadWrite", resourceCulture);
            }
        }
        
        public static string AccessRightsTooltipBody {
            get {
                return ResourceManager.GetString("AccessRightsTooltipBody", resourceCulture);
            }
        }
        
        public static string AccessRightsTooltipTitle {
            get {
                return ResourceManager.GetString("AccessRightsTooltipTitle", resourceCulture);
            }
        }
        
        public static string AccountCreateButton {
            get {
                return ResourceManager.GetString("AccountCreateButton", resourceCulture);
            }
        }
        
        public static string AccountCreateOption {
            get {
                return ResourceManager.GetString("AccountCreateOption", resourceCulture);
            }
        }
        
        public static string AccountDialogTitle {
            get {
                return ResourceManager.GetString("AccountDialogTitle", resourceCulture);
            }
        }
        
        public static string AccountEditLink {
            get {
                return ResourceManager.GetString("AccountEditLink", resourceCulture);
            }
        }
        
        public static string AccountEmailAddressLabel {
            get {
                return ResourceManager.GetString("AccountEmailAddressLabel", resourceCulture);
            }
        }
        
        public static string AccountEmailLabel {
            get {
                return ResourceManager.GetString("AccountEmailLabel", resourceCulture);
            }
        }
        
        public static string AccountExistsAlready {
            get {
                return ResourceManager.GetString("AccountExistsAlready", resourceCulture);
            }
        }
        
        public static string AccountHint {
            get {
                return ResourceManager.GetString("AccountHint", resourceCulture);
            }
        }
        
        public static string AccountLabel {
            get {
                return ResourceManager.GetString("AccountLabel", resourceCulture);
            }
        }
        
        public static string AccountLoginButton {
            get {
                return ResourceManager.GetString("AccountLoginButton", resourceCulture);
            }
        }
        
        public static string AccountLoginOption {
            get {
                return ResourceManager.GetString("AccountLoginOption", resourceCulture);
            }
        }
        
        public static string AccountLostPasswordLink {
            get {
                return ResourceManager.GetString("AccountLostPasswordLink", resourceCulture);
            }
        }
        
        public static string AccountManageLink {
            get {
                return ResourceManager.GetString("AccountManageLink", resourceCulture);
            }
        }
        
        public static string AccountNameHint {
            get {
                return ResourceManager.GetString("AccountNameHint", resourceCulture);
            }
        }
        
        public static string AccountNameLabel {
            get {
                return ResourceManager.GetString("AccountNameLabel", resourceCulture);
            }
        }
        
        public static string AccountNotFound {
            get {
                return ResourceManager.GetString("AccountNotFound", resourceCulture);
            }
        }
        
        public static string AccountPasswordHint {
            get {
                return ResourceManager.GetString("AccountPasswordHint", resourceCulture);
            }
        }
        
        public static string AccountPasswordLabel {
            get {
                return ResourceManager.GetString("AccountPasswordLabel", resourceCulture);
            }
        }
        
        public static string AddAccountFailure {
            get {
                return ResourceManager.GetString("AddAccountFailure", resourceCulture);
            }
        }
        
        public static string AddAccountStatus {
            get {
                return ResourceManager.GetString("AddAccountStatus", resourceCulture);
            }
        }
        
        public static string AddAccountSuccess {
            get {
                return ResourceManager.GetString("AddAccountSuccess", resourceCulture);
            }
        }
        
        public static string AddCategoryFailure {
            get {
                return ResourceManager.GetString("AddCategoryFailure", resourceCulture);
            }
        }
        
        public static string AddCategoryStatus {
            get {
                return ResourceManager.GetString("AddCategoryStatus", resourceCulture);
            }
        }
        
        public static string AddExistingShapeLibraryButtonTooltipBody {
            get {
                return ResourceManager.GetString("AddExistingShapeLibraryButtonTooltipBody", resourceCulture);
            }
        }
        
        public static string AddExistingShapeLibraryButtonTooltipTitle {
            get {
                return ResourceManager.GetString("AddExistingShapeLibraryButtonTooltipTitle", resourceCulture);
            }
        }
        
        public static string AddOnlineShapeLibraryDialogTitle {
            get {
                return ResourceManager.GetString("AddOnlineShapeLibraryDialogTitle", resourceCulture);
            }
        }
        
        public static string AddRootCategoryMenu {
            get {
                return ResourceManager.GetString("AddRootCategoryMenu", resourceCulture);
            }
        }
        
        public static string AddRootCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("AddRootCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string AddShapeButton {
            get {
                return ResourceManager.GetString("AddShapeButton", resourceCulture);
            }
        }
        
        public static string AddShapeButtonTooltip {
            get {
                return ResourceManager.GetString("AddShapeButtonTooltip", resourceCulture);
            }
        }
        
        public static string AddShapeFailure {
            get {
                return ResourceManager.GetString("AddShapeFailure", resourceCulture);
            }
        }
        
        public static string AddShapeLibraryButton {
            get {
                return ResourceManager.GetString("AddShapeLibraryButton", resourceCulture);
            }
        }
        
        public static string AddShapeLibraryButtonTooltip {
            get {
                return ResourceManager.GetString("AddShapeLibraryButtonTooltip", resourceCulture);
            }
        }
        
        public static string AddShapeLibraryButtonTooltipBody {
            get {
                return ResourceManager.GetString("AddShapeLibraryButtonTooltipBody", resourceCulture);
            }
        }
        
        public static string AddShapeLibraryButtonTooltipTitle {
            get {
                return ResourceManager.GetString("AddShapeLibraryButtonTooltipTitle", resourceCulture);
            }
        }
        
        public static string AddShapeMenu {
            get {
                return ResourceManager.GetString("AddShapeMenu", resourceCulture);
            }
        }
        
        public static string AddShapeMenuTooltip {
            get {
                return ResourceManager.GetString("AddShapeMenuTooltip", resourceCulture);
            }
        }
        
        public static string AddShapePowerPointMenu {
            get {
                return ResourceManager.GetString("AddShapePowerPointMenu", resourceCulture);
            }
        }
        
        public static string AddShapesButton {
            get {
                return ResourceManager.GetString("AddShapesButton", resourceCulture);
            }
        }
        
        public static string AddShapesDialogTitle {
            get {
                return ResourceManager.GetString("AddShapesDialogTitle", resourceCulture);
            }
        }
        
        public static string AddShapesFailure {
            get {
                return ResourceManager.GetString("AddShapesFailure", resourceCulture);
            }
        }
        
        public static string AddShapesMenu {
            get {
                return ResourceManager.GetString("AddShapesMenu", resourceCulture);
            }
        }
        
        public static string AddShapesMenuTooltip {
            get {
                return ResourceManager.GetString("AddShapesMenuTooltip", resourceCulture);
            }
        }
        
        public static string AddShapeStatus {
            get {
                return ResourceManager.GetString("AddShapeStatus", resourceCulture);
            }
        }
        
        public static string AddShapeToSlideMenuItem {
            get {
                return ResourceManager.GetString("AddShapeToSlideMenuItem", resourceCulture);
            }
        }
        
        public static string AddShapeToSlideMenuItemTooltip {
            get {
                return ResourceManager.GetString("AddShapeToSlideMenuItemTooltip", resourceCulture);
            }
        }
        
        public static string AddShapeUndoItem {
            get {
                return ResourceManager.GetString("AddShapeUndoItem", resourceCulture);
            }
        }
        
        public static string AddSubCategoryMenu {
            get {
                return ResourceManager.GetString("AddSubCategoryMenu", resourceCulture);
            }
        }
        
        public static string AddSubCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("AddSubCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string AddUserBody {
            get {
                return ResourceManager.GetString("AddUserBody", resourceCulture);
            }
        }
        
        public static string AddUserButton {
            get {
                return ResourceManager.GetString("AddUserButton", resourceCulture);
            }
        }
        
        public static string AddUserButtonTooltip {
            get {
                return ResourceManager.GetString("AddUserButtonTooltip", resourceCulture);
            }
        }
        
        public static string AddUserDialogTitle {
            get {
                return ResourceManager.GetString("AddUserDialogTitle", resourceCulture);
            }
        }
        
        public static string AddUserEmailAddressLabel {
            get {
                return ResourceManager.GetString("AddUserEmailAddressLabel", resourceCulture);
            }
        }
        
        public static string AddUserFailure {
            get {
                return ResourceManager.GetString("AddUserFailure", resourceCulture);
            }
        }
        
        public static string AddUserMenu {
            get {
                return ResourceManager.GetString("AddUserMenu", resourceCulture);
            }
        }
        
        public static string AddUserNameLabel {
            get {
                return ResourceManager.GetString("AddUserNameLabel", resourceCulture);
            }
        }
        
        public static string AddUserStatus {
            get {
                return ResourceManager.GetString("AddUserStatus", resourceCulture);
            }
        }
        
        public static string AddUserSuccess {
            get {
                return ResourceManager.GetString("AddUserSuccess", resourceCulture);
            }
        }
        
        public static string AppCopyright {
            get {
                return ResourceManager.GetString("AppCopyright", resourceCulture);
            }
        }
        
        public static string AppVersion {
            get {
                return ResourceManager.GetString("AppVersion", resourceCulture);
            }
        }
        
        public static string AuthenticationFailed {
            get {
                return ResourceManager.GetString("AuthenticationFailed", resourceCulture);
            }
        }
        
        public static string AuthorizationFailed {
            get {
                return ResourceManager.GetString("AuthorizationFailed", resourceCulture);
            }
        }
        
        public static string BaseNameLabel {
            get {
                return ResourceManager.GetString("BaseNameLabel", resourceCulture);
            }
        }
        
        public static string BuyButton {
            get {
                return ResourceManager.GetString("BuyButton", resourceCulture);
            }
        }
        
        public static string BuyButtonTooltip {
            get {
                return ResourceManager.GetString("BuyButtonTooltip", resourceCulture);
            }
        }
        
        public static string BuyLicenseButton {
            get {
                return ResourceManager.GetString("BuyLicenseButton", resourceCulture);
            }
        }
        
        public static string BuyShapeCollectionLink {
            get {
                return ResourceManager.GetString("BuyShapeCollectionLink", resourceCulture);
            }
        }
        
        public static string BuyUpgradeButton {
            get {
                return ResourceManager.GetString("BuyUpgradeButton", resourceCulture);
            }
        }
        
        public static string BuyUpgradeButtonTooltip {
            get {
                return ResourceManager.GetString("BuyUpgradeButtonTooltip", resourceCulture);
            }
        }
        
        public static string CancelButton {
            get {
                return ResourceManager.GetString("CancelButton", resourceCulture);
            }
        }
        
        public static string CancelDownloadStatus {
            get {
                return ResourceManager.GetString("CancelDownloadStatus", resourceCulture);
            }
        }
        
        public static string Canceling {
            get {
                return ResourceManager.GetString("Canceling", resourceCulture);
            }
        }
        
        public static string CancelRequestStatus {
            get {
                return ResourceManager.GetString("CancelRequestStatus", resourceCulture);
            }
        }
        
        public static string CannotAddToReadOnlyShapeLibrary {
            get {
                return ResourceManager.GetString("CannotAddToReadOnlyShapeLibrary", resourceCulture);
            }
        }
        
        public static string CategoryDefaultName {
            get {
                return ResourceManager.GetString("CategoryDefaultName", resourceCulture);
            }
        }
        
        public static string CategoryNotFound {
            get {
                return ResourceManager.GetString("CategoryNotFound", resourceCulture);
            }
        }
        
        public static string CategorySettingsAuthorLabel {
            get {
                return ResourceManager.GetString("CategorySettingsAuthorLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsAuthorWebsiteLabel {
            get {
                return ResourceManager.GetString("CategorySettingsAuthorWebsiteLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsCostLabel {
            get {
                return ResourceManager.GetString("CategorySettingsCostLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsDescriptionLabel {
            get {
                return ResourceManager.GetString("CategorySettingsDescriptionLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsDialogTitle {
            get {
                return ResourceManager.GetString("CategorySettingsDialogTitle", resourceCulture);
            }
        }
        
        public static string CategorySettingsIsFeatured {
            get {
                return ResourceManager.GetString("CategorySettingsIsFeatured", resourceCulture);
            }
        }
        
        public static string CategorySettingsIsPublic {
            get {
                return ResourceManager.GetString("CategorySettingsIsPublic", resourceCulture);
            }
        }
        
        public static string CategorySettingsLicenseLabel {
            get {
                return ResourceManager.GetString("CategorySettingsLicenseLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsLicenseLinkLabel {
            get {
                return ResourceManager.GetString("CategorySettingsLicenseLinkLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsMenu {
            get {
                return ResourceManager.GetString("CategorySettingsMenu", resourceCulture);
            }
        }
        
        public static string CategorySettingsMenuTooltip {
            get {
                return ResourceManager.GetString("CategorySettingsMenuTooltip", resourceCulture);
            }
        }
        
        public static string CategorySettingsPaymentRequired {
            get {
                return ResourceManager.GetString("CategorySettingsPaymentRequired", resourceCulture);
            }
        }
        
        public static string CategorySettingsScreenshotLabel {
            get {
                return ResourceManager.GetString("CategorySettingsScreenshotLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsShapeIconSizeLabel {
            get {
                return ResourceManager.GetString("CategorySettingsShapeIconSizeLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsShowShapeNames {
            get {
                return ResourceManager.GetString("CategorySettingsShowShapeNames", resourceCulture);
            }
        }
        
        public static string CategorySettingsSlugLabel {
            get {
                return ResourceManager.GetString("CategorySettingsSlugLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsSortKeyLabel {
            get {
                return ResourceManager.GetString("CategorySettingsSortKeyLabel", resourceCulture);
            }
        }
        
        public static string CategorySettingsTrialShapesPerCategory {
            get {
                return ResourceManager.GetString("CategorySettingsTrialShapesPerCategory", resourceCulture);
            }
        }
        
        public static string CheckAccountFailure {
            get {
                return ResourceManager.GetString("CheckAccountFailure", resourceCulture);
            }
        }
        
        public static string CheckAccountStatus {
            get {
                return ResourceManager.GetString("CheckAccountStatus", resourceCulture);
            }
        }
        
        public static string CheckForUpdatesButton {
            get {
                return ResourceManager.GetString("CheckForUpdatesButton", resourceCulture);
            }
        }
        
        public static string CheckForUpdatesButtonTooltip {
            get {
                return ResourceManager.GetString("CheckForUpdatesButtonTooltip", resourceCulture);
            }
        }
        
        public static string CloseButton {
            get {
                return ResourceManager.GetString("CloseButton", resourceCulture);
            }
        }
        
        public static string CollapseAllBelowMenu {
            get {
                return ResourceManager.GetString("CollapseAllBelowMenu", resourceCulture);
            }
        }
        
        public static string CollapseAllBelowMenuTooltip {
            get {
                return ResourceManager.GetString("CollapseAllBelowMenuTooltip", resourceCulture);
            }
        }
        
        public static string CollapseAllMenu {
            get {
                return ResourceManager.GetString("CollapseAllMenu", resourceCulture);
            }
        }
        
        public static string CollapseAllMenuTooltip {
            get {
                return ResourceManager.GetString("CollapseAllMenuTooltip", resourceCulture);
            }
        }
        
        public static string ConnectionConnectFailure {
            get {
                return ResourceManager.GetString("ConnectionConnectFailure", resourceCulture);
            }
        }
        
        public static string ConnectionTimout {
            get {
                return ResourceManager.GetString("ConnectionTimout", resourceCulture);
            }
        }
        
        public static string ContinueButton {
            get {
                return ResourceManager.GetString("ContinueButton", resourceCulture);
            }
        }
        
        public static string CopyCategoryMenu {
            get {
                return ResourceManager.GetString("CopyCategoryMenu", resourceCulture);
            }
        }
        
        public static string CopyCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("CopyCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string CopyShapeMenu {
            get {
                return ResourceManager.GetString("CopyShapeMenu", resourceCulture);
            }
        }
        
        public static string CopyShapeMenuTooltip {
            get {
                return ResourceManager.GetString("CopyShapeMenuTooltip", resourceCulture);
            }
        }
        
        public static string CreateNewShapeLibraryButtonTooltipBody {
            get {
                return ResourceManager.GetString("CreateNewShapeLibraryButtonTooltipBody", resourceCulture);
            }
        }
        
        public static string CreateNewShapeLibraryButtonTooltipTitle {
            get {
                return ResourceManager.GetString("CreateNewShapeLibraryButtonTooltipTitle", resourceCulture);
            }
        }
        
        public static string CreateShapeLibraryFailure {
            get {
                return ResourceManager.GetString("CreateShapeLibraryFailure", resourceCulture);
            }
        }
        
        public static string CreateShapeLibraryStatus {
            get {
                return ResourceManager.GetString("CreateShapeLibraryStatus", resourceCulture);
            }
        }
        
        public static string CreateShapeLibrarySuccess {
            get {
                return ResourceManager.GetString("CreateShapeLibrarySuccess", resourceCulture);
            }
        }
        
        public static string CutCategoryMenu {
            get {
                return ResourceManager.GetString("CutCategoryMenu", resourceCulture);
            }
        }
        
        public static string CutCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("CutCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string CutShapeMenu {
            get {
                return ResourceManager.GetString("CutShapeMenu", resourceCulture);
            }
        }
        
        public static string CutShapeMenuTooltip {
            get {
                return ResourceManager.GetString("CutShapeMenuTooltip", resourceCulture);
            }
        }
        
        public static string DialogFilterAllFiles {
            get {
                return ResourceManager.GetString("DialogFilterAllFiles", resourceCulture);
            }
        }
        
        public static string DialogFilterAllSupportedFiles {
            get {
                return ResourceManager.GetString("DialogFilterAllSupportedFiles", resourceCulture);
            }
        }
        
        public static string DialogFilterGraphicFiles {
            get {
                return ResourceManager.GetString("DialogFilterGraphicFiles", resourceCulture);
            }
        }
        
        public static string DialogFilterPmstFiles {
            get {
                return ResourceManager.GetString("DialogFilterPmstFiles", resourceCulture);
            }
        }
        
        public static string DialogFilterSbsxFiles {
            get {
                return ResourceManager.GetString("DialogFilterSbsxFiles", resourceCulture);
            }
        }
        
        public static string DialogFilterShapeFiles {
            get {
                return ResourceManager.GetString("DialogFilterShapeFiles", resourceCulture);
            }
        }
        
        public static string DownloadAuthor {
            get {
                return ResourceManager.GetString("DownloadAuthor", resourceCulture);
            }
        }
        
        public static string DownloadBuyNow {
            get {
                return ResourceManager.GetString("DownloadBuyNow", resourceCulture);
            }
        }
        
        public static string DownloadCost {
            get {
                return ResourceManager.GetString("DownloadCost", resourceCulture);
            }
        }
        
        public static string DownloadFree {
            get {
                return ResourceManager.GetString("DownloadFree", resourceCulture);
            }
        }
        
        public static string DownloadLicense {
            get {
                return ResourceManager.GetString("DownloadLicense", resourceCulture);
            }
        }
        
        public static string DownloadMoreShapes {
            get {
                return ResourceManager.GetString("DownloadMoreShapes", resourceCulture);
            }
        }
        
        public static string DownloadNow {
            get {
                return ResourceManager.GetString("DownloadNow", resourceCulture);
            }
        }
        
        public static string DownloadNumberOfShapes {
            get {
                return ResourceManager.GetString("DownloadNumberOfShapes", resourceCulture);
            }
        }
        
        public static string DownloadShapeDataFailure {
            get {
                return ResourceManager.GetString("DownloadShapeDataFailure", resourceCulture);
            }
        }
        
        public static string DownloadShapeDataStatus {
            get {
                return ResourceManager.GetString("DownloadShapeDataStatus", resourceCulture);
            }
        }
        
        public static string DownloadShapeLibraryFailure {
            get {
                return ResourceManager.GetString("DownloadShapeLibraryFailure", resourceCulture);
            }
        }
        
        public static string DownloadShapeLibraryName {
            get {
                return ResourceManager.GetString("DownloadShapeLibraryName", resourceCulture);
            }
        }
        
        public static string DownloadShapeLibraryStatus {
            get {
                return ResourceManager.GetString("DownloadShapeLibraryStatus", resourceCulture);
            }
        }
        
        public static string DownloadShapesButton {
            get {
                return ResourceManager.GetString("DownloadShapesButton", resourceCulture);
            }
        }
        
        public static string DownloadShapesButtonTooltip {
            get {
                return ResourceManager.GetString("DownloadShapesButtonTooltip", resourceCulture);
            }
        }
        
        public static string DownloadShapesContinueBrowsingButton {
            get {
                return ResourceManager.GetString("DownloadShapesContinueBrowsingButton", resourceCulture);
            }
        }
        
        public static string DownloadShapesDialogTitle {
            get {
                return ResourceManager.GetString("DownloadShapesDialogTitle", resourceCulture);
            }
        }
        
        public static string DownloadShapesFailure {
            get {
                return ResourceManager.GetString("DownloadShapesFailure", resourceCulture);
            }
        }
        
        public static string DownloadShapesSearchBox {
            get {
                return ResourceManager.GetString("DownloadShapesSearchBox", resourceCulture);
            }
        }
        
        public static string DownloadShapesShowButton {
            get {
                return ResourceManager.GetString("DownloadShapesShowButton", resourceCulture);
            }
        }
        
        public static string DownloadShapesStatus {
            get {
                return ResourceManager.GetString("DownloadShapesStatus", resourceCulture);
            }
        }
        
        public static string DownloadShapesSuccess {
            get {
                return ResourceManager.GetString("DownloadShapesSuccess", resourceCulture);
            }
        }
        
        public static string DownloadTags {
            get {
                return ResourceManager.GetString("DownloadTags", resourceCulture);
            }
        }
        
        public static string EmptyCategoryMessageAddShape {
            get {
                return ResourceManager.GetString("EmptyCategoryMessageAddShape", resourceCulture);
            }
        }
        
        public static string EmptyCategoryMessageDefault {
            get {
                return ResourceManager.GetString("EmptyCategoryMessageDefault", resourceCulture);
            }
        }
        
        public static string EmptyDownloadDialog {
            get {
                return ResourceManager.GetString("EmptyDownloadDialog", resourceCulture);
            }
        }
        
        public static string EmptyShapeLibraryAddRootCategory {
            get {
                return ResourceManager.GetString("EmptyShapeLibraryAddRootCategory", resourceCulture);
            }
        }
        
        public static string EmptyShapeLibraryDefault {
            get {
                return ResourceManager.GetString("EmptyShapeLibraryDefault", resourceCulture);
            }
        }
        
        public static string EmptyShapeLibraryDownloadMore {
            get {
                return ResourceManager.GetString("EmptyShapeLibraryDownloadMore", resourceCulture);
            }
        }
        
        public static string EnterLicenseActivateButton {
            get {
                return ResourceManager.GetString("EnterLicenseActivateButton", resourceCulture);
            }
        }
        
        public static string EnterLicenseButton {
            get {
                return ResourceManager.GetString("EnterLicenseButton", resourceCulture);
            }
        }
        
        public static string EnterLicenseButtonTooltip {
            get {
                return ResourceManager.GetString("EnterLicenseButtonTooltip", resourceCulture);
            }
        }
        
        public static string EnterLicenseCodeButton {
            get {
                return ResourceManager.GetString("EnterLicenseCodeButton", resourceCulture);
            }
        }
        
        public static string EnterLicenseCodeLabel {
            get {
                return ResourceManager.GetString("EnterLicenseCodeLabel", resourceCulture);
            }
        }
        
        public static string EnterLicenseDialogTitle {
            get {
                return ResourceManager.GetString("EnterLicenseDialogTitle", resourceCulture);
            }
        }
        
        public static string EnterLicenseLabel {
            get {
                return ResourceManager.GetString("EnterLicenseLabel", resourceCulture);
            }
        }
        
        public static string EnterLicenseNameLabel {
            get {
                return ResourceManager.GetString("EnterLicenseNameLabel", resourceCulture);
            }
        }
        
        public static string ExpandAllBelowMenu {
            get {
                return ResourceManager.GetString("ExpandAllBelowMenu", resourceCulture);
            }
        }
        
        public static string ExpandAllBelowMenuTooltip {
            get {
                return ResourceManager.GetString("ExpandAllBelowMenuTooltip", resourceCulture);
            }
        }
        
        public static string ExpandAllMenu {
            get {
                return ResourceManager.GetString("ExpandAllMenu", resourceCulture);
            }
        }
        
        public static string ExpandAllMenuTooltip {
            get {
                return ResourceManager.GetString("ExpandAllMenuTooltip", resourceCulture);
            }
        }
        
        public static string ExpandCollapseMenu {
            get {
                return ResourceManager.GetString("ExpandCollapseMenu", resourceCulture);
            }
        }
        
        public static string ExportCategoryDialogTitle {
            get {
                return ResourceManager.GetString("ExportCategoryDialogTitle", resourceCulture);
            }
        }
        
        public static string ExportCategoryFailure {
            get {
                return ResourceManager.GetString("ExportCategoryFailure", resourceCulture);
            }
        }
        
        public static string ExportCategoryMenu {
            get {
                return ResourceManager.GetString("ExportCategoryMenu", resourceCulture);
            }
        }
        
        public static string ExportCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("ExportCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string FasooDrmDetected {
            get {
                return ResourceManager.GetString("FasooDrmDetected", resourceCulture);
            }
        }
        
        public static string FullVersionActivated {
            get {
                return ResourceManager.GetString("FullVersionActivated", resourceCulture);
            }
        }
        
        public static string FullVersionRequiredBody {
            get {
                return ResourceManager.GetString("FullVersionRequiredBody", resourceCulture);
            }
        }
        
        public static string FullVersionRequiredDialogTitle {
            get {
                return ResourceManager.GetString("FullVersionRequiredDialogTitle", resourceCulture);
            }
        }
        
        public static string FullVersionRequiredHeader {
            get {
                return ResourceManager.GetString("FullVersionRequiredHeader", resourceCulture);
            }
        }
        
        public static string GetShapeDataFailure {
            get {
                return ResourceManager.GetString("GetShapeDataFailure", resourceCulture);
            }
        }
        
        public static string IconLabel {
            get {
                return ResourceManager.GetString("IconLabel", resourceCulture);
            }
        }
        
        public static string ImportFileFailure {
            get {
                return ResourceManager.GetString("ImportFileFailure", resourceCulture);
            }
        }
        
        public static string ImportImagesFailure {
            get {
                return ResourceManager.GetString("ImportImagesFailure", resourceCulture);
            }
        }
        
        public static string ImportImagesStatus {
            get {
                return ResourceManager.GetString("ImportImagesStatus", resourceCulture);
            }
        }
        
        public static string ImportShapesButton {
            get {
                return ResourceManager.GetString("ImportShapesButton", resourceCulture);
            }
        }
        
        public static string ImportShapesButtonTooltip {
            get {
                return ResourceManager.GetString("ImportShapesButtonTooltip", resourceCulture);
            }
        }
        
        public static string ImportShapesDialogTitle {
            get {
                return ResourceManager.GetString("ImportShapesDialogTitle", resourceCulture);
            }
        }
        
        public static string ImportShapesStatus {
            get {
                return ResourceManager.GetString("ImportShapesStatus", resourceCulture);
            }
        }
        
        public static string ImportShapesStatusDialogTitle {
            get {
                return ResourceManager.GetString("ImportShapesStatusDialogTitle", resourceCulture);
            }
        }
        
        public static string InternalServerError {
            get {
                return ResourceManager.GetString("InternalServerError", resourceCulture);
            }
        }
        
        public static string InvalidExtensionData {
            get {
                return ResourceManager.GetString("InvalidExtensionData", resourceCulture);
            }
        }
        
        public static string InvalidParameterMessageFormat {
            get {
                return ResourceManager.GetString("InvalidParameterMessageFormat", resourceCulture);
            }
        }
        
        public static string LicenseCodeBlacklisted {
            get {
                return ResourceManager.GetString("LicenseCodeBlacklisted", resourceCulture);
            }
        }
        
        public static string LicenseCodeExpired {
            get {
                return ResourceManager.GetString("LicenseCodeExpired", resourceCulture);
            }
        }
        
        public static string LicenseCodeInvalid {
            get {
                return ResourceManager.GetString("LicenseCodeInvalid", resourceCulture);
            }
        }
        
        public static string LicenseCodeOld {
            get {
                return ResourceManager.GetString("LicenseCodeOld", resourceCulture);
            }
        }
        
        public static string LicenseCodeUpgradeOffer {
            get {
                return ResourceManager.GetString("LicenseCodeUpgradeOffer", resourceCulture);
            }
        }
        
        public static string LicenseDataRemoved {
            get {
                return ResourceManager.GetString("LicenseDataRemoved", resourceCulture);
            }
        }
        
        public static string LicenseDetails {
            get {
                return ResourceManager.GetString("LicenseDetails", resourceCulture);
            }
        }
        
        public static string LicenseDetailsQuantityDefault {
            get {
                return ResourceManager.GetString("LicenseDetailsQuantityDefault", resourceCulture);
            }
        }
        
        public static string LicenseDetailsQuantityEnterprise {
            get {
                return ResourceManager.GetString("LicenseDetailsQuantityEnterprise", resourceCulture);
            }
        }
        
        public static string LicenseDetailsQuantityMultiUser {
            get {
                return ResourceManager.GetString("LicenseDetailsQuantityMultiUser", resourceCulture);
            }
        }
        
        public static string LicenseDetailsTypeFree {
            get {
                return ResourceManager.GetString("LicenseDetailsTypeFree", resourceCulture);
            }
        }
        
        public static string LicenseDetailsTypeReview {
            get {
                return ResourceManager.GetString("LicenseDetailsTypeReview", resourceCulture);
            }
        }
        
        public static string LicenseDetailsValidityDays {
            get {
                return ResourceManager.GetString("LicenseDetailsValidityDays", resourceCulture);
            }
        }
        
        public static string LicenseDetailsValidityOneDay {
            get {
                return ResourceManager.GetString("LicenseDetailsValidityOneDay", resourceCulture);
            }
        }
        
        public static string LicenseDetailsValidityVersion {
            get {
                return ResourceManager.GetString("LicenseDetailsValidityVersion", resourceCulture);
            }
        }
        
        public static string LicenseTrial {
            get {
                return ResourceManager.GetString("LicenseTrial", resourceCulture);
            }
        }
        
        public static string LicenseTrialCallToAction {
            get {
                return ResourceManager.GetString("LicenseTrialCallToAction", resourceCulture);
            }
        }
        
        public static string LoadImageFailure {
            get {
                return ResourceManager.GetString("LoadImageFailure", resourceCulture);
            }
        }
        
        public static string LoadShapeLibraryFailure {
            get {
                return ResourceManager.GetString("LoadShapeLibraryFailure", resourceCulture);
            }
        }
        
        public static string LoadShapeLibraryListFailure {
            get {
                return ResourceManager.GetString("LoadShapeLibraryListFailure", resourceCulture);
            }
        }
        
        public static string LoadShapeLibraryListStatus {
            get {
                return ResourceManager.GetString("LoadShapeLibraryListStatus", resourceCulture);
            }
        }
        
        public static string LoadShapeLibraryStatus {
            get {
                return ResourceManager.GetString("LoadShapeLibraryStatus", resourceCulture);
            }
        }
        
        public static string LoadShapesFailure {
            get {
                return ResourceManager.GetString("LoadShapesFailure", resourceCulture);
            }
        }
        
        public static string LoadShapesStatus {
            get {
                return ResourceManager.GetString("LoadShapesStatus", resourceCulture);
            }
        }
        
        public static string LoginFailure {
            get {
                return ResourceManager.GetString("LoginFailure", resourceCulture);
            }
        }
        
        public static string LoginIncorrect {
            get {
                return ResourceManager.GetString("LoginIncorrect", resourceCulture);
            }
        }
        
        public static string LoginPasswordIncorrect {
            get {
                return ResourceManager.GetString("LoginPasswordIncorrect", resourceCulture);
            }
        }
        
        public static string LoginStatus {
            get {
                return ResourceManager.GetString("LoginStatus", resourceCulture);
            }
        }
        
        public static string LoginSuccess {
            get {
                return ResourceManager.GetString("LoginSuccess", resourceCulture);
            }
        }
        
        public static string MaxUsersReached {
            get {
                return ResourceManager.GetString("MaxUsersReached", resourceCulture);
            }
        }
        
        public static string MissingDownloadDescription {
            get {
                return ResourceManager.GetString("MissingDownloadDescription", resourceCulture);
            }
        }
        
        public static string MyShapeLibraryName {
            get {
                return ResourceManager.GetString("MyShapeLibraryName", resourceCulture);
            }
        }
        
        public static string NameLabel {
            get {
                return ResourceManager.GetString("NameLabel", resourceCulture);
            }
        }
        
        public static string NoShapeLibraryAvailableToAddShapeTo {
            get {
                return ResourceManager.GetString("NoShapeLibraryAvailableToAddShapeTo", resourceCulture);
            }
        }
        
        public static string NoShapeLibraryAvailableToImportInto {
            get {
                return ResourceManager.GetString("NoShapeLibraryAvailableToImportInto", resourceCulture);
            }
        }
        
        public static string NotAvailableAbbr {
            get {
                return ResourceManager.GetString("NotAvailableAbbr", resourceCulture);
            }
        }
        
        public static string OkButton {
            get {
                return ResourceManager.GetString("OkButton", resourceCulture);
            }
        }
        
        public static string OnlineShapeLibraryDefaultName {
            get {
                return ResourceManager.GetString("OnlineShapeLibraryDefaultName", resourceCulture);
            }
        }
        
        public static string OverwriteCategoryQuestion {
            get {
                return ResourceManager.GetString("OverwriteCategoryQuestion", resourceCulture);
            }
        }
        
        public static string PasteCategoryFailure {
            get {
                return ResourceManager.GetString("PasteCategoryFailure", resourceCulture);
            }
        }
        
        public static string PasteCategoryMenu {
            get {
                return ResourceManager.GetString("PasteCategoryMenu", resourceCulture);
            }
        }
        
        public static string PasteCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("PasteCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string PasteCategoryStatus {
            get {
                return ResourceManager.GetString("PasteCategoryStatus", resourceCulture);
            }
        }
        
        public static string PasteRootCategoryMenu {
            get {
                return ResourceManager.GetString("PasteRootCategoryMenu", resourceCulture);
            }
        }
        
        public static string PasteRootCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("PasteRootCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string PasteShapeFailure {
            get {
                return ResourceManager.GetString("PasteShapeFailure", resourceCulture);
            }
        }
        
        public static string PasteShapeMenu {
            get {
                return ResourceManager.GetString("PasteShapeMenu", resourceCulture);
            }
        }
        
        public static string PasteShapeMenuTooltip {
            get {
                return ResourceManager.GetString("PasteShapeMenuTooltip", resourceCulture);
            }
        }
        
        public static string PasteShapeStatus {
            get {
                return ResourceManager.GetString("PasteShapeStatus", resourceCulture);
            }
        }
        
        public static string PaymentRequired {
            get {
                return ResourceManager.GetString("PaymentRequired", resourceCulture);
            }
        }
        
        public static string RateLimitExceeded {
            get {
                return ResourceManager.GetString("RateLimitExceeded", resourceCulture);
            }
        }
        
        public static string RefreshShapeLibraryListStatus {
            get {
                return ResourceManager.GetString("RefreshShapeLibraryListStatus", resourceCulture);
            }
        }
        
        public static string RemoveCategoryConfirmation {
            get {
                return ResourceManager.GetString("RemoveCategoryConfirmation", resourceCulture);
            }
        }
        
        public static string RemoveCategoryFailure {
            get {
                return ResourceManager.GetString("RemoveCategoryFailure", resourceCulture);
            }
        }
        
        public static string RemoveCategoryFailureReadOnly {
            get {
                return ResourceManager.GetString("RemoveCategoryFailureReadOnly", resourceCulture);
            }
        }
        
        public static string RemoveCategoryMenu {
            get {
                return ResourceManager.GetString("RemoveCategoryMenu", resourceCulture);
            }
        }
        
        public static string RemoveCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("RemoveCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string RemoveCategoryStatus {
            get {
                return ResourceManager.GetString("RemoveCategoryStatus", resourceCulture);
            }
        }
        
        public static string RemoveShapeConfirmation {
            get {
                return ResourceManager.GetString("RemoveShapeConfirmation", resourceCulture);
            }
        }
        
        public static string RemoveShapeFailure {
            get {
                return ResourceManager.GetString("RemoveShapeFailure", resourceCulture);
            }
        }
        
        public static string RemoveShapeFailureReadOnly {
            get {
                return ResourceManager.GetString("RemoveShapeFailureReadOnly", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryCompletelyConfirmation {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryCompletelyConfirmation", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryCompletelyMenu {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryCompletelyMenu", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryConfirmation {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryConfirmation", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryFailure {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryFailure", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryMenu {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryMenu", resourceCulture);
            }
        }
        
        public static string RemoveShapeLibraryStatus {
            get {
                return ResourceManager.GetString("RemoveShapeLibraryStatus", resourceCulture);
            }
        }
        
        public static string RemoveShapeMenuItem {
            get {
                return ResourceManager.GetString("RemoveShapeMenuItem", resourceCulture);
            }
        }
        
        public static string RemoveShapeMenuItemTooltip {
            get {
                return ResourceManager.GetString("RemoveShapeMenuItemTooltip", resourceCulture);
            }
        }
        
        public static string RemoveShapeStatus {
            get {
                return ResourceManager.GetString("RemoveShapeStatus", resourceCulture);
            }
        }
        
        public static string RenameCategoryFailureReadOnly {
            get {
                return ResourceManager.GetString("RenameCategoryFailureReadOnly", resourceCulture);
            }
        }
        
        public static string RenameCategoryMenu {
            get {
                return ResourceManager.GetString("RenameCategoryMenu", resourceCulture);
            }
        }
        
        public static string RenameCategoryMenuTooltip {
            get {
                return ResourceManager.GetString("RenameCategoryMenuTooltip", resourceCulture);
            }
        }
        
        public static string RenameShapeFailureReadOnly {
            get {
                return ResourceManager.GetString("RenameShapeFailureReadOnly", resourceCulture);
            }
        }
        
        public static string RenameShapeMenuItem {
            get {
                return ResourceManager.GetString("RenameShapeMenuItem", resourceCulture);
            }
        }
        
        public static string RenameShapeMenuItemToolTip {
            get {
                return ResourceManager.GetString("RenameShapeMenuItemToolTip", resourceCulture);
            }
        }
        
        public static string SearchBoxDefaultText {
            get {
                return ResourceManager.GetString("SearchBoxDefaultText", resourceCulture);
            }
        }
        
        public static string SelectCategoryBody {
            get {
                return ResourceManager.GetString("SelectCategoryBody", resourceCulture);
            }
        }
        
        public static string SelectCategoryDialogTitle {
            get {
                return ResourceManager.GetString("SelectCategoryDialogTitle", resourceCulture);
            }
        }
        
        public static string SelectNextTabButtonTooltipBody {
            get {
                return ResourceManager.GetString("SelectNextTabButtonTooltipBody", resourceCulture);
            }
        }
        
        public static string SelectNextTabButtonTooltipTitle {
            get {
                return ResourceManager.GetString("SelectNextTabButtonTooltipTitle", resourceCulture);
            }
        }
        
        public static string SelectPreviousTabButtonTooltipBody {
            get {
                return ResourceManager.GetString("SelectPreviousTabButtonTooltipBody", resourceCulture);
            }
        }
        
        public static string SelectPreviousTabButtonTooltipTitle {
            get {
                return ResourceManager.GetString("SelectPreviousTabButtonTooltipTitle", resourceCulture);
            }
        }
        
        public static string SendEmailFailed {
            get {
                return ResourceManager.GetString("SendEmailFailed", resourceCulture);
            }
        }
        
        public static string ServerAccessFailure {
            get {
                return ResourceManager.GetString("ServerAccessFailure", resourceCulture);
            }
        }
        
        public static string ServerBusy {
            get {
                return ResourceManager.GetString("ServerBusy", resourceCulture);
            }
        }
        
        public static string ServerError {
            get {
                return ResourceManager.GetString("ServerError", resourceCulture);
            }
        }
        
        public static string ShapeDefaultName {
            get {
                return ResourceManager.GetString("ShapeDefaultName", resourceCulture);
            }
        }
        
        public static string ShapeLibrariesRefreshButton {
            get {
                return ResourceManager.GetString("ShapeLibrariesRefreshButton", resourceCulture);
            }
        }
        
        public static string ShapeLibraryAddButton {
            get {
                return ResourceManager.GetString("ShapeLibraryAddButton", resourceCulture);
            }
        }
        
        public static string ShapeLibraryCreateButton {
            get {
                return ResourceManager.GetString("ShapeLibraryCreateButton", resourceCulture);
            }
        }
        
        public static string ShapeLibraryCreateOption {
            get {
                return ResourceManager.GetString("ShapeLibraryCreateOption", resourceCulture);
            }
        }
        
        public static string ShapeLibraryDefaultName {
            get {
                return ResourceManager.GetString("ShapeLibraryDefaultName", resourceCulture);
            }
        }
        
        public static string ShapeLibraryListEmpty {
            get {
                return ResourceManager.GetString("ShapeLibraryListEmpty", resourceCulture);
            }
        }
        
        public static string ShapeLibraryListItemId {
            get {
                return ResourceManager.GetString("ShapeLibraryListItemId", resourceCulture);
            }
        }
        
        public static string ShapeLibraryLoadOption {
            get {
                return ResourceManager.GetString("ShapeLibraryLoadOption", resourceCulture);
            }
        }
        
        public static string ShapeLibraryNotFound {
            get {
                return ResourceManager.GetString("ShapeLibraryNotFound", resourceCulture);
            }
        }
        
        public static string ShapeLibrarySettingsDialogTitle {
            get {
                return ResourceManager.GetString("ShapeLibrarySettingsDialogTitle", resourceCulture);
            }
        }
        
        public static string ShapeLibrarySettingsIdLabel {
            get {
                return ResourceManager.GetString("ShapeLibrarySettingsIdLabel", resourceCulture);
            }
        }
        
        public static string ShapeLibrarySettingsManageLink {
            get {
                return ResourceManager.GetString("ShapeLibrarySettingsManageLink", resourceCulture);
            }
        }
        
        public static string ShapeLibrarySettingsMenu {
            get {
                return ResourceManager.GetString("ShapeLibrarySettingsMenu", resourceCulture);
            }
        }
        
        public static string ShapeLibrarySuspended {
            get {
                return ResourceManager.GetString("ShapeLibrarySuspended", resourceCulture);
            }
        }
        
        public static string ShapeLibraryTrialExpired {
            get {
                return ResourceManager.GetString("ShapeLibraryTrialExpired", resourceCulture);
            }
        }
        
        public static string ShapeNotFound {
            get {
                return ResourceManager.GetString("ShapeNotFound", resourceCulture);
            }
        }
        
        public static string ShapeSelectionRequired {
            get {
                return ResourceManager.GetString("ShapeSelectionRequired", resourceCulture);
            }
        }
        
        public static string ShapeSettingsDialogTitle {
            get {
                return ResourceManager.GetString("ShapeSettingsDialogTitle", resourceCulture);
            }
        }
        
        public static string ShapeSettingsMenuItem {
            get {
                return ResourceManager.GetString("ShapeSettingsMenuItem", resourceCulture);
            }
        }
        
        public static string ShapeSettingsMenuItemTooltip {
            get {
                return ResourceManager.GetString("ShapeSettingsMenuItemTooltip", resourceCulture);
            }
        }
        
        public static string ShapesSearchBox {
            get {
                return ResourceManager.GetString("ShapesSearchBox", resourceCulture);
            }
        }
        
        public static string SharedShapesBody {
            get {
                return ResourceManager.GetString("SharedShapesBody", resourceCulture);
            }
        }
        
        public static string SharedShapesTab {
            get {
                return ResourceManager.GetString("SharedShapesTab", resourceCulture);
            }
        }
        
        public static string ShowShapesButton {
            get {
                return ResourceManager.GetString("ShowShapesButton", resourceCulture);
            }
        }
        
        public static string ShowShapesButtonTooltip {
            get {
                return ResourceManager.GetString("ShowShapesButtonTooltip", resourceCulture);
            }
        }
        
        public static string SlugExistsAlready {
            get {
                return ResourceManager.GetString("SlugExistsAlready", resourceCulture);
            }
        }
        
        public static string SmartResizeUndoItem {
            get {
                return ResourceManager.GetString("SmartResizeUndoItem", resourceCulture);
            }
        }
        
        public static string SortKeyTooltipBody {
            get {
                return ResourceManager.GetString("SortKeyTooltipBody", resourceCulture);
            }
        }
        
        public static string StorageQuotaExceeded {
            get {
                return ResourceManager.GetString("StorageQuotaExceeded", resourceCulture);
            }
        }
        
        public static string SubCategoryDefaultName {
            get {
                return ResourceManager.GetString("SubCategoryDefaultName", resourceCulture);
            }
        }
        
        public static string SubscriptionCanceled {
            get {
                return ResourceManager.GetString("SubscriptionCanceled", resourceCulture);
            }
        }
        
        public static string TagsLabel {
            get {
                return ResourceManager.GetString("TagsLabel", resourceCulture);
            }
        }
        
        public static string TaskPaneTitle {
            get {
                return ResourceManager.GetString("TaskPaneTitle", resourceCulture);
            }
        }
        
        public static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
        
        public static string UpdateCategoryFailure {
            get {
                return ResourceManager.GetString("UpdateCategoryFailure", resourceCulture);
            }
        }
        
        public static string UpdateCategoryStatus {
            get {
                return ResourceManager.GetString("UpdateCategoryStatus", resourceCulture);
            }
        }
        
        public static string UpdateFromServerFailure {
            get {
                return ResourceManager.GetString("UpdateFromServerFailure", resourceCulture);
            }
        }
        
        public static string UpdateFromServerFailureInvalidPassword {
            get {
                return ResourceManager.GetString("UpdateFromServerFailureInvalidPassword", resourceCulture);
            }
        }
        
        public static string UpdateFromServerFailureShapeLibraryNotFound {
            get {
                return ResourceManager.GetString("UpdateFromServerFailureShapeLibraryNotFound", resourceCulture);
            }
        }
        
        public static string UpdateFromServerStatus {
            get {
                return ResourceManager.GetString("UpdateFromServerStatus", resourceCulture);
            }
        }
        
        public static string UpdateShapeFailure {
            get {
                return ResourceManager.GetString("UpdateShapeFailure", resourceCulture);
            }
        }
        
        public static string UpdateShapeFailureReadOnly {
            get {
                return ResourceManager.GetString("UpdateShapeFailureReadOnly", resourceCulture);
            }
        }
        
        public static string UpdateShapeLibraryFailure {
            get {
                return ResourceManager.GetString("UpdateShapeLibraryFailure", resourceCulture);
            }
        }
        
        public static string UpdateShapeLibraryStatus {
            get {
                return ResourceManager.GetString("UpdateShapeLibraryStatus", resourceCulture);
            }
        }
        
        public static string UpdateShapeMenuItem {
            get {
                return ResourceManager.GetString("UpdateShapeMenuItem", resourceCulture);
            }
        }
        
        public static string UpdateShapeMenuItemTooltip {
            get {
                return ResourceManager.GetString("UpdateShapeMenuItemTooltip", resourceCulture);
            }
        }
        
        public static string UpdateShapeStatus {
            get {
                return ResourceManager.GetString("UpdateShapeStatus", resourceCulture);
            }
        }
        
        public static string UserExistsAlready {
            get {
                return ResourceManager.GetString("UserExistsAlready", resourceCulture);
            }
        }
        
        public static string ValidatePasswordFailure {
            get {
                return ResourceManager.GetString("ValidatePasswordFailure", resourceCulture);
            }
        }
        
        public static string ValidatePasswordStatus {
            get {
                return ResourceManager.GetString("ValidatePasswordStatus", resourceCulture);
            }
        }
    }
}
