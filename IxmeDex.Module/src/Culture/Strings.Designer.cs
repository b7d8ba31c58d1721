namespace IxmeDex.Culture {
    using System;
    
    
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxmeDex.Culture.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        
        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }
        
        public static string AlgorithmCheckTitleWindow {
            get {
                return ResourceManager.GetString("AlgorithmCheckTitleWindow", resourceCulture);
            }
        }
        
        public static string AllBooksCaption {
            get {
                return ResourceManager.GetString("AllBooksCaption", resourceCulture);
            }
        }
        
        public static string AllTypes {
            get {
                return ResourceManager.GetString("AllTypes", resourceCulture);
            }
        }
        
        public static string AppFilesTemplate {
            get {
                return ResourceManager.GetString("AppFilesTemplate", resourceCulture);
            }
        }
        
        public static string AppliedProjectSaveInfo {
            get {
                return ResourceManager.GetString("AppliedProjectSaveInfo", resourceCulture);
            }
        }
        
        public static string Association {
            get {
                return ResourceManager.GetString("Association", resourceCulture);
            }
        }
        
        public static string AssociationNoTransferError {
            get {
                return ResourceManager.GetString("AssociationNoTransferError", resourceCulture);
            }
        }
        
        public static string AssociationSynchroPrepTitleWindow {
            get {
                return ResourceManager.GetString("AssociationSynchroPrepTitleWindow", resourceCulture);
            }
        }
        
        public static string AssociationWritePrepTitleWindow {
            get {
                return ResourceManager.GetString("AssociationWritePrepTitleWindow", resourceCulture);
            }
        }
        
        public static string BitItem {
            get {
                return ResourceManager.GetString("BitItem", resourceCulture);
            }
        }
        
        public static string BookDefaultName {
            get {
                return ResourceManager.GetString("BookDefaultName", resourceCulture);
            }
        }
        
        public static string BookNameTitleWindow {
            get {
                return ResourceManager.GetString("BookNameTitleWindow", resourceCulture);
            }
        }
        
        public static string BookRenameEmptyError {
            get {
                return ResourceManager.GetString("BookRenameEmptyError", resourceCulture);
            }
        }
        
        public static string BtnCaptionApply {
            get {
                return ResourceManager.GetString("BtnCaptionApply", resourceCulture);
            }
        }
        
        public static string BtnCaptionCancel {
            get {
                return ResourceManager.GetString("BtnCaptionCancel", resourceCulture);
            }
        }
        
        public static string BtnCaptionClearAll {
            get {
                return ResourceManager.GetString("BtnCaptionClearAll", resourceCulture);
            }
        }
        
        public static string BtnCaptionClearLog {
            get {
                return ResourceManager.GetString("BtnCaptionClearLog", resourceCulture);
            }
        }
        
        public static string BtnCaptionClose {
            get {
                return ResourceManager.GetString("BtnCaptionClose", resourceCulture);
            }
        }
        
        public static string BtnCaptionConnect {
            get {
                return ResourceManager.GetString("BtnCaptionConnect", resourceCulture);
            }
        }
        
        public static string BtnCaptionContinuе {
            get {
                return ResourceManager.GetString("BtnCaptionContinuе", resourceCulture);
            }
        }
        
        public static string BtnCaptionConvert {
            get {
                return ResourceManager.GetString("BtnCaptionConvert", resourceCulture);
            }
        }
        
        public static string BtnCaptionCreate {
            get {
                return ResourceManager.GetString("BtnCaptionCreate", resourceCulture);
            }
        }
        
        public static string BtnCaptionDelReference {
            get {
                return ResourceManager.GetString("BtnCaptionDelReference", resourceCulture);
            }
        }
        
        public static string BtnCaptionDisconnect {
            get {
                return ResourceManager.GetString("BtnCaptionDisconnect", resourceCulture);
            }
        }
        
        public static string BtnCaptionDownloadKey {
            get {
                return ResourceManager.GetString("BtnCaptionDownloadKey", resourceCulture);
            }
        }
        
        public static string BtnCaptionImport {
            get {
                return ResourceManager.GetString("BtnCaptionImport", resourceCulture);
            }
        }
        
        public static string BtnCaptionOK {
            get {
                return ResourceManager.GetString("BtnCaptionOK", resourceCulture);
            }
        }
        
        public static string BtnCaptionOpen {
            get {
                return ResourceManager.GetString("BtnCaptionOpen", resourceCulture);
            }
        }
        
        public static string BtnCaptionProjectsBrowse {
            get {
                return ResourceManager.GetString("BtnCaptionProjectsBrowse", resourceCulture);
            }
        }
        
        public static string BtnCaptionReset {
            get {
                return ResourceManager.GetString("BtnCaptionReset", resourceCulture);
            }
        }
        
        public static string BtnCaptionRestoreAll {
            get {
                return ResourceManager.GetString("BtnCaptionRestoreAll", resourceCulture);
            }
        }
        
        public static string BtnCaptionSaveFile {
            get {
                return ResourceManager.GetString("BtnCaptionSaveFile", resourceCulture);
            }
        }
        
        public static string BtnCaptionSet {
            get {
                return ResourceManager.GetString("BtnCaptionSet", resourceCulture);
            }
        }
        
        public static string BtnCaptionShutdown {
            get {
                return ResourceManager.GetString("BtnCaptionShutdown", resourceCulture);
            }
        }
        
        public static string BtnCaptionUndo {
            get {
                return ResourceManager.GetString("BtnCaptionUndo", resourceCulture);
            }
        }
        
        public static string BtnCaptionUpload {
            get {
                return ResourceManager.GetString("BtnCaptionUpload", resourceCulture);
            }
        }
        
        public static string BtnCaptionUploadLic {
            get {
                return ResourceManager.GetString("BtnCaptionUploadLic", resourceCulture);
            }
        }
        
        public static string CertificateFilesTemplate {
            get {
                return ResourceManager.GetString("CertificateFilesTemplate", resourceCulture);
            }
        }
        
        public static string Characteristics {
            get {
                return ResourceManager.GetString("Characteristics", resourceCulture);
            }
        }
        
        public static string CmdAddBook {
            get {
                return ResourceManager.GetString("CmdAddBook", resourceCulture);
            }
        }
        
        public static string CmdAddInputConn {
            get {
                return ResourceManager.GetString("CmdAddInputConn", resourceCulture);
            }
        }
        
        public static string CmdAddOutputConn {
            get {
                return ResourceManager.GetString("CmdAddOutputConn", resourceCulture);
            }
        }
        
        public static string CmdAddStencil {
            get {
                return ResourceManager.GetString("CmdAddStencil", resourceCulture);
            }
        }
        
        public static string CmdChangeCharacter {
            get {
                return ResourceManager.GetString("CmdChangeCharacter", resourceCulture);
            }
        }
        
        public static string CmdChangeConstant {
            get {
                return ResourceManager.GetString("CmdChangeConstant", resourceCulture);
            }
        }
        
        public static string CmdChangeMacroTypeLabel {
            get {
                return ResourceManager.GetString("CmdChangeMacroTypeLabel", resourceCulture);
            }
        }
        
        public static string CmdChangeMacroTypeName {
            get {
                return ResourceManager.GetString("CmdChangeMacroTypeName", resourceCulture);
            }
        }
        
        public static string CmdChangeMaskQuality {
            get {
                return ResourceManager.GetString("CmdChangeMaskQuality", resourceCulture);
            }
        }
        
        public static string CmdChangeParameter {
            get {
                return ResourceManager.GetString("CmdChangeParameter", resourceCulture);
            }
        }
        
        public static string CmdChangePrepFlags {
            get {
                return ResourceManager.GetString("CmdChangePrepFlags", resourceCulture);
            }
        }
        
        public static string CmdChangeTagOrder {
            get {
                return ResourceManager.GetString("CmdChangeTagOrder", resourceCulture);
            }
        }
        
        public static string CmdCreateCharacter {
            get {
                return ResourceManager.GetString("CmdCreateCharacter", resourceCulture);
            }
        }
        
        public static string CmdCreateConnection {
            get {
                return ResourceManager.GetString("CmdCreateConnection", resourceCulture);
            }
        }
        
        public static string CmdCreateConstant {
            get {
                return ResourceManager.GetString("CmdCreateConstant", resourceCulture);
            }
        }
        
        public static string CmdCreateMacroTemplate {
            get {
                return ResourceManager.GetString("CmdCreateMacroTemplate", resourceCulture);
            }
        }
        
        public static string CmdCreateParameter {
            get {
                return ResourceManager.GetString("CmdCreateParameter", resourceCulture);
            }
        }
        
        public static string CmdCreateRelationship {
            get {
                return ResourceManager.GetString("CmdCreateRelationship", resourceCulture);
            }
        }
        
        public static string CmdCreateTag {
            get {
                return ResourceManager.GetString("CmdCreateTag", resourceCulture);
            }
        }
        
        public static string CmdCutAssociationNoName {
            get {
                return ResourceManager.GetString("CmdCutAssociationNoName", resourceCulture);
            }
        }
        
        public static string CmdCutConnection {
            get {
                return ResourceManager.GetString("CmdCutConnection", resourceCulture);
            }
        }
        
        public static string CmdCutFragment {
            get {
                return ResourceManager.GetString("CmdCutFragment", resourceCulture);
            }
        }
        
        public static string CmdCutRelationship {
            get {
                return ResourceManager.GetString("CmdCutRelationship", resourceCulture);
            }
        }
        
        public static string CmdCutShape {
            get {
                return ResourceManager.GetString("CmdCutShape", resourceCulture);
            }
        }
        
        public static string CmdCutSrcJmp {
            get {
                return ResourceManager.GetString("CmdCutSrcJmp", resourceCulture);
            }
        }
        
        public static string CmdCutTag {
            get {
                return ResourceManager.GetString("CmdCutTag", resourceCulture);
            }
        }
        
        public static string CmdDelAssociationNoName {
            get {
                return ResourceManager.GetString("CmdDelAssociationNoName", resourceCulture);
            }
        }
        
        public static string CmdDelBook {
            get {
                return ResourceManager.GetString("CmdDelBook", resourceCulture);
            }
        }
        
        public static string CmdDelCharacter {
            get {
                return ResourceManager.GetString("CmdDelCharacter", resourceCulture);
            }
        }
        
        public static string CmdDelConstant {
            get {
                return ResourceManager.GetString("CmdDelConstant", resourceCulture);
            }
        }
        
        public static string CmdDeleteConnection {
            get {
                return ResourceManager.GetString("CmdDeleteConnection", resourceCulture);
            }
        }
        
        public static string CmdDeleteRelationship {
            get {
                return ResourceManager.GetString("CmdDeleteRelationship", resourceCulture);
            }
        }
        
        public static string CmdDeleteTag {
            get {
                return ResourceManager.GetString("CmdDeleteTag", resourceCulture);
            }
        }
        
        public static string CmdDelFragment {
            get {
                return ResourceManager.GetString("CmdDelFragment", resourceCulture);
            }
        }
        
        public static string CmdDelInputConn {
            get {
                return ResourceManager.GetString("CmdDelInputConn", resourceCulture);
            }
        }
        
        public static string CmdDelMacroTemplate {
            get {
                return ResourceManager.GetString("CmdDelMacroTemplate", resourceCulture);
            }
        }
        
        public static string CmdDelOutputConn {
            get {
                return ResourceManager.GetString("CmdDelOutputConn", resourceCulture);
            }
        }
        
        public static string CmdDelParameter {
            get {
                return ResourceManager.GetString("CmdDelParameter", resourceCulture);
            }
        }
        
        public static string CmdDelShape {
            get {
                return ResourceManager.GetString("CmdDelShape", resourceCulture);
            }
        }
        
        public static string CmdDelSrcJmp {
            get {
                return ResourceManager.GetString("CmdDelSrcJmp", resourceCulture);
            }
        }
        
        public static string CmdDelStencil {
            get {
                return ResourceManager.GetString("CmdDelStencil", resourceCulture);
            }
        }
        
        public static string CmdPasteFragment {
            get {
                return ResourceManager.GetString("CmdPasteFragment", resourceCulture);
            }
        }
        
        public static string CmdRenameBook {
            get {
                return ResourceManager.GetString("CmdRenameBook", resourceCulture);
            }
        }
        
        public static string CmdRenameStencil {
            get {
                return ResourceManager.GetString("CmdRenameStencil", resourceCulture);
            }
        }
        
        public static string CmdUpdateDocumentComment {
            get {
                return ResourceManager.GetString("CmdUpdateDocumentComment", resourceCulture);
            }
        }
        
        public static string CollapseAllToolTip {
            get {
                return ResourceManager.GetString("CollapseAllToolTip", resourceCulture);
            }
        }
        
        public static string ColumnProjectAuthor {
            get {
                return ResourceManager.GetString("ColumnProjectAuthor", resourceCulture);
            }
        }
        
        public static string ColumnProjectComment {
            get {
                return ResourceManager.GetString("ColumnProjectComment", resourceCulture);
            }
        }
        
        public static string ColumnProjectLastChange {
            get {
                return ResourceManager.GetString("ColumnProjectLastChange", resourceCulture);
            }
        }
        
        public static string ColumnProjectName {
            get {
                return ResourceManager.GetString("ColumnProjectName", resourceCulture);
            }
        }
        
        public static string ColumnProjectPath {
            get {
                return ResourceManager.GetString("ColumnProjectPath", resourceCulture);
            }
        }
        
        public static string CommInfoTraceStepTag {
            get {
                return ResourceManager.GetString("CommInfoTraceStepTag", resourceCulture);
            }
        }
        
        public static string CommunicationInitError {
            get {
                return ResourceManager.GetString("CommunicationInitError", resourceCulture);
            }
        }
        
        public static string CommunicationPortError {
            get {
                return ResourceManager.GetString("CommunicationPortError", resourceCulture);
            }
        }
        
        public static string CommunicationTypeError {
            get {
                return ResourceManager.GetString("CommunicationTypeError", resourceCulture);
            }
        }
        
        public static string ConstantCastError {
            get {
                return ResourceManager.GetString("ConstantCastError", resourceCulture);
            }
        }
        
        public static string ConstantDeleteWarning {
            get {
                return ResourceManager.GetString("ConstantDeleteWarning", resourceCulture);
            }
        }
        
        public static string Constantes {
            get {
                return ResourceManager.GetString("Constantes", resourceCulture);
            }
        }
        
        public static string ControlCommandsPageTitle {
            get {
                return ResourceManager.GetString("ControlCommandsPageTitle", resourceCulture);
            }
        }
        
        public static string ConvertedProjectSave {
            get {
                return ResourceManager.GetString("ConvertedProjectSave", resourceCulture);
            }
        }
        
        public static string CreateBookToolTip {
            get {
                return ResourceManager.GetString("CreateBookToolTip", resourceCulture);
            }
        }
        
        public static string CreateMacroTemplateToolTip {
            get {
                return ResourceManager.GetString("CreateMacroTemplateToolTip", resourceCulture);
            }
        }
        
        public static string CreateProjectAuthor {
            get {
                return ResourceManager.GetString("CreateProjectAuthor", resourceCulture);
            }
        }
        
        public static string CreateProjectComment {
            get {
                return ResourceManager.GetString("CreateProjectComment", resourceCulture);
            }
        }
        
        public static string CreateProjectDeviceName {
            get {
                return ResourceManager.GetString("CreateProjectDeviceName", resourceCulture);
            }
        }
        
        public static string CreateProjectDeviceVersion {
            get {
                return ResourceManager.GetString("CreateProjectDeviceVersion", resourceCulture);
            }
        }
        
        public static string CreateProjectDocumentParam {
            get {
                return ResourceManager.GetString("CreateProjectDocumentParam", resourceCulture);
            }
        }
        
        public static string CreateProjectName {
            get {
                return ResourceManager.GetString("CreateProjectName", resourceCulture);
            }
        }
        
        public static string CreateProjectPath {
            get {
                return ResourceManager.GetString("CreateProjectPath", resourceCulture);
            }
        }
        
        public static string CreateProjectText {
            get {
                return ResourceManager.GetString("CreateProjectText", resourceCulture);
            }
        }
        
        public static string CreateTitleWindow {
            get {
                return ResourceManager.GetString("CreateTitleWindow", resourceCulture);
            }
        }
        
        public static string DbgCoreNotFind {
            get {
                return ResourceManager.GetString("DbgCoreNotFind", resourceCulture);
            }
        }
        
        public static string DebugingGoNextToolTip {
            get {
                return ResourceManager.GetString("DebugingGoNextToolTip", resourceCulture);
            }
        }
        
        public static string DebugingPassToToolTip {
            get {
                return ResourceManager.GetString("DebugingPassToToolTip", resourceCulture);
            }
        }
        
        public static string DebugingPauseOffTagToolTip {
            get {
                return ResourceManager.GetString("DebugingPauseOffTagToolTip", resourceCulture);
            }
        }
        
        public static string DebugingPauseOnTagToolTip {
            get {
                return ResourceManager.GetString("DebugingPauseOnTagToolTip", resourceCulture);
            }
        }
        
        public static string DebugingRealtimeToolTip {
            get {
                return ResourceManager.GetString("DebugingRealtimeToolTip", resourceCulture);
            }
        }
        
        public static string DebugingSelectTagToolTip {
            get {
                return ResourceManager.GetString("DebugingSelectTagToolTip", resourceCulture);
            }
        }
        
        public static string DebugingStepMSecToolTip {
            get {
                return ResourceManager.GetString("DebugingStepMSecToolTip", resourceCulture);
            }
        }
        
        public static string DebugingStepTagToolTip {
            get {
                return ResourceManager.GetString("DebugingStepTagToolTip", resourceCulture);
            }
        }
        
        public static string DebugingStepTimeToolTip {
            get {
                return ResourceManager.GetString("DebugingStepTimeToolTip", resourceCulture);
            }
        }
        
        public static string DebugingStopToolTip {
            get {
                return ResourceManager.GetString("DebugingStopToolTip", resourceCulture);
            }
        }
        
        public static string DeleteBookTitleWindow {
            get {
                return ResourceManager.GetString("DeleteBookTitleWindow", resourceCulture);
            }
        }
        
        public static string DeleteBookToolTip {
            get {
                return ResourceManager.GetString("DeleteBookToolTip", resourceCulture);
            }
        }
        
        public static string DeleteMacroTemplateToolTip {
            get {
                return ResourceManager.GetString("DeleteMacroTemplateToolTip", resourceCulture);
            }
        }
        
        public static string DeleteStencilToolTip {
            get {
                return ResourceManager.GetString("DeleteStencilToolTip", resourceCulture);
            }
        }
        
        public static string Detail {
            get {
                return ResourceManager.GetString("Detail", resourceCulture);
            }
        }
        
        public static string DeviceForceToolTip {
            get {
                return ResourceManager.GetString("DeviceForceToolTip", resourceCulture);
            }
        }
        
        public static string DeviceID {
            get {
                return ResourceManager.GetString("DeviceID", resourceCulture);
            }
        }
        
        public static string DeviceInformationPageTitle {
            get {
                return ResourceManager.GetString("DeviceInformationPageTitle", resourceCulture);
            }
        }
        
        public static string DeviceState {
            get {
                return ResourceManager.GetString("DeviceState", resourceCulture);
            }
        }
        
        public static string DeviceStateJob {
            get {
                return ResourceManager.GetString("DeviceStateJob", resourceCulture);
            }
        }
        
        public static string DeviceStateLimitedJob {
            get {
                return ResourceManager.GetString("DeviceStateLimitedJob", resourceCulture);
            }
        }
        
        public static string DeviceStateNoConnect {
            get {
                return ResourceManager.GetString("DeviceStateNoConnect", resourceCulture);
            }
        }
        
        public static string DeviceStateTuning {
            get {
                return ResourceManager.GetString("DeviceStateTuning", resourceCulture);
            }
        }
        
        public static string DeviceStateUnknown {
            get {
                return ResourceManager.GetString("DeviceStateUnknown", resourceCulture);
            }
        }
        
        public static string DeviceStateWaitCommit {
            get {
                return ResourceManager.GetString("DeviceStateWaitCommit", resourceCulture);
            }
        }
        
        public static string DeviceStateWaitLicense {
            get {
                return ResourceManager.GetString("DeviceStateWaitLicense", resourceCulture);
            }
        }
        
        public static string DeviceStateWaitRestart {
            get {
                return ResourceManager.GetString("DeviceStateWaitRestart", resourceCulture);
            }
        }
        
        public static string DeviceSynchroToolTip {
            get {
                return ResourceManager.GetString("DeviceSynchroToolTip", resourceCulture);
            }
        }
        
        public static string DeviceText {
            get {
                return ResourceManager.GetString("DeviceText", resourceCulture);
            }
        }
        
        public static string DeviceTextB {
            get {
                return ResourceManager.GetString("DeviceTextB", resourceCulture);
            }
        }
        
        public static string DeviceTextD {
            get {
                return ResourceManager.GetString("DeviceTextD", resourceCulture);
            }
        }
        
        public static string DeviceTime {
            get {
                return ResourceManager.GetString("DeviceTime", resourceCulture);
            }
        }
        
        public static string DeviceType {
            get {
                return ResourceManager.GetString("DeviceType", resourceCulture);
            }
        }
        
        public static string DocEditorErrorRepeatSet {
            get {
                return ResourceManager.GetString("DocEditorErrorRepeatSet", resourceCulture);
            }
        }
        
        public static string DocumenErrorOpen {
            get {
                return ResourceManager.GetString("DocumenErrorOpen", resourceCulture);
            }
        }
        
        public static string DocumentText {
            get {
                return ResourceManager.GetString("DocumentText", resourceCulture);
            }
        }
        
        public static string DrawAlignToBottomHint {
            get {
                return ResourceManager.GetString("DrawAlignToBottomHint", resourceCulture);
            }
        }
        
        public static string DrawAlignToHorzHint {
            get {
                return ResourceManager.GetString("DrawAlignToHorzHint", resourceCulture);
            }
        }
        
        public static string DrawAlignToLeftHint {
            get {
                return ResourceManager.GetString("DrawAlignToLeftHint", resourceCulture);
            }
        }
        
        public static string DrawAlignToRightHint {
            get {
                return ResourceManager.GetString("DrawAlignToRightHint", resourceCulture);
            }
        }
        
        public static string DrawAlignToTopHint {
            get {
                return ResourceManager.GetString("DrawAlignToTopHint", resourceCulture);
            }
        }
        
        public static string DrawAlignToVertHint {
            get {
                return ResourceManager.GetString("DrawAlignToVertHint", resourceCulture);
            }
        }
        
        public static string DrawCircleToolTip {
            get {
                return ResourceManager.GetString("DrawCircleToolTip", resourceCulture);
            }
        }
        
        public static string DrawConnectorToolTip {
            get {
                return ResourceManager.GetString("DrawConnectorToolTip", resourceCulture);
            }
        }
        
        public static string DrawFillToolTip {
            get {
                return ResourceManager.GetString("DrawFillToolTip", resourceCulture);
            }
        }
        
        public static string DrawFontToolTip {
            get {
                return ResourceManager.GetString("DrawFontToolTip", resourceCulture);
            }
        }
        
        public static string DrawGroupToolTip {
            get {
                return ResourceManager.GetString("DrawGroupToolTip", resourceCulture);
            }
        }
        
        public static string DrawLineToolTip {
            get {
                return ResourceManager.GetString("DrawLineToolTip", resourceCulture);
            }
        }
        
        public static string DrawOrderBackwardHint {
            get {
                return ResourceManager.GetString("DrawOrderBackwardHint", resourceCulture);
            }
        }
        
        public static string DrawOrderForwardHint {
            get {
                return ResourceManager.GetString("DrawOrderForwardHint", resourceCulture);
            }
        }
        
        public static string DrawOrderMoveBackHint {
            get {
                return ResourceManager.GetString("DrawOrderMoveBackHint", resourceCulture);
            }
        }
        
        public static string DrawOrderMoveFrontHint {
            get {
                return ResourceManager.GetString("DrawOrderMoveFrontHint", resourceCulture);
            }
        }
        
        public static string DrawPageAddToolTip {
            get {
                return ResourceManager.GetString("DrawPageAddToolTip", resourceCulture);
            }
        }
        
        public static string DrawPageDelToolTip {
            get {
                return ResourceManager.GetString("DrawPageDelToolTip", resourceCulture);
            }
        }
        
        public static string DrawPenToolTip {
            get {
                return ResourceManager.GetString("DrawPenToolTip", resourceCulture);
            }
        }
        
        public static string DrawRectangleToolTip {
            get {
                return ResourceManager.GetString("DrawRectangleToolTip", resourceCulture);
            }
        }
        
        public static string DrawSelectToolTip {
            get {
                return ResourceManager.GetString("DrawSelectToolTip", resourceCulture);
            }
        }
        
        public static string DrawShowGridToolTip {
            get {
                return ResourceManager.GetString("DrawShowGridToolTip", resourceCulture);
            }
        }
        
        public static string DrawSnapGridToolTip {
            get {
                return ResourceManager.GetString("DrawSnapGridToolTip", resourceCulture);
            }
        }
        
        public static string DrawTextToolTip {
            get {
                return ResourceManager.GetString("DrawTextToolTip", resourceCulture);
            }
        }
        
        public static string DrawTransferToLibToolTip {
            get {
                return ResourceManager.GetString("DrawTransferToLibToolTip", resourceCulture);
            }
        }
        
        public static string DrawUngroupToolTip {
            get {
                return ResourceManager.GetString("DrawUngroupToolTip", resourceCulture);
            }
        }
        
        public static string EditBookNameToolTip {
            get {
                return ResourceManager.GetString("EditBookNameToolTip", resourceCulture);
            }
        }
        
        public static string ElementFormat {
            get {
                return ResourceManager.GetString("ElementFormat", resourceCulture);
            }
        }
        
        public static string ElementText {
            get {
                return ResourceManager.GetString("ElementText", resourceCulture);
            }
        }
        
        public static string EndBookConvertation {
            get {
                return ResourceManager.GetString("EndBookConvertation", resourceCulture);
            }
        }
        
        public static string EndLibraryConvertation {
            get {
                return ResourceManager.GetString("EndLibraryConvertation", resourceCulture);
            }
        }
        
        public static string EndMacroTemplateConvertation {
            get {
                return ResourceManager.GetString("EndMacroTemplateConvertation", resourceCulture);
            }
        }
        
        public static string EndProjectConvertation {
            get {
                return ResourceManager.GetString("EndProjectConvertation", resourceCulture);
            }
        }
        
        public static string EnumItemFormat {
            get {
                return ResourceManager.GetString("EnumItemFormat", resourceCulture);
            }
        }
        
        public static string ErrorCaption {
            get {
                return ResourceManager.GetString("ErrorCaption", resourceCulture);
            }
        }
        
        public static string ExpandAllToolTip {
            get {
                return ResourceManager.GetString("ExpandAllToolTip", resourceCulture);
            }
        }
        
        public static string False {
            get {
                return ResourceManager.GetString("False", resourceCulture);
            }
        }
        
        public static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        
        public static string FileExistsQuestion {
            get {
                return ResourceManager.GetString("FileExistsQuestion", resourceCulture);
            }
        }
        
        public static string FileHashCorrupt {
            get {
                return ResourceManager.GetString("FileHashCorrupt", resourceCulture);
            }
        }
        
        public static string FileLangHashCorrupt {
            get {
                return ResourceManager.GetString("FileLangHashCorrupt", resourceCulture);
            }
        }
        
        public static string FileNoLongerExists {
            get {
                return ResourceManager.GetString("FileNoLongerExists", resourceCulture);
            }
        }
        
        public static string FileNotExists {
            get {
                return ResourceManager.GetString("FileNotExists", resourceCulture);
            }
        }
        
        public static string FileNotExistsInfo {
            get {
                return ResourceManager.GetString("FileNotExistsInfo", resourceCulture);
            }
        }
        
        public static string FileNotLocked {
            get {
                return ResourceManager.GetString("FileNotLocked", resourceCulture);
            }
        }
        
        public static string FirmwareRelease {
            get {
                return ResourceManager.GetString("FirmwareRelease", resourceCulture);
            }
        }
        
        public static string FirmwareReleaseNumber {
            get {
                return ResourceManager.GetString("FirmwareReleaseNumber", resourceCulture);
            }
        }
        
        public static string FirmwareVersion {
            get {
                return ResourceManager.GetString("FirmwareVersion", resourceCulture);
            }
        }
        
        public static string FirmwareVersionNumber {
            get {
                return ResourceManager.GetString("FirmwareVersionNumber", resourceCulture);
            }
        }
        
        public static string ForceValueGroupBoxHeader {
            get {
                return ResourceManager.GetString("ForceValueGroupBoxHeader", resourceCulture);
            }
        }
        
        public static string ForceValueTitleWindow {
            get {
                return ResourceManager.GetString("ForceValueTitleWindow", resourceCulture);
            }
        }
        
        public static string FullAssociationIDFormat {
            get {
                return ResourceManager.GetString("FullAssociationIDFormat", resourceCulture);
            }
        }
        
        public static string FullTraceFormat {
            get {
                return ResourceManager.GetString("FullTraceFormat", resourceCulture);
            }
        }
        
        public static string ImportBooksToolTip {
            get {
                return ResourceManager.GetString("ImportBooksToolTip", resourceCulture);
            }
        }
        
        public static string ImportLibraryTitleWindow {
            get {
                return ResourceManager.GetString("ImportLibraryTitleWindow", resourceCulture);
            }
        }
        
        public static string ImportMacroTemplateTitleWindow {
            get {
                return ResourceManager.GetString("ImportMacroTemplateTitleWindow", resourceCulture);
            }
        }
        
        public static string InDeviceToolTip {
            get {
                return ResourceManager.GetString("InDeviceToolTip", resourceCulture);
            }
        }
        
        public static string InfoMacroTemplateToolTip {
            get {
                return ResourceManager.GetString("InfoMacroTemplateToolTip", resourceCulture);
            }
        }
        
        public static string InProjectToolTip {
            get {
                return ResourceManager.GetString("InProjectToolTip", resourceCulture);
            }
        }
        
        public static string Inputs {
            get {
                return ResourceManager.GetString("Inputs", resourceCulture);
            }
        }
        
        public static string InvalidCharacteristicError {
            get {
                return ResourceManager.GetString("InvalidCharacteristicError", resourceCulture);
            }
        }
        
        public static string InvalidConstantError {
            get {
                return ResourceManager.GetString("InvalidConstantError", resourceCulture);
            }
        }
        
        public static string InvalidInputError {
            get {
                return ResourceManager.GetString("InvalidInputError", resourceCulture);
            }
        }
        
        public static string InvalidOutputError {
            get {
                return ResourceManager.GetString("InvalidOutputError", resourceCulture);
            }
        }
        
        public static string InvalidParameterError {
            get {
                return ResourceManager.GetString("InvalidParameterError", resourceCulture);
            }
        }
        
        public static string InvalidSourceTagError {
            get {
                return ResourceManager.GetString("InvalidSourceTagError", resourceCulture);
            }
        }
        
        public static string InvalidTargetTagError {
            get {
                return ResourceManager.GetString("InvalidTargetTagError", resourceCulture);
            }
        }
        
        public static string InvalidUntypeError {
            get {
                return ResourceManager.GetString("InvalidUntypeError", resourceCulture);
            }
        }
        
        public static string IpAddressFieldTitle {
            get {
                return ResourceManager.GetString("IpAddressFieldTitle", resourceCulture);
            }
        }
        
        public static string IpPortFieldTitle {
            get {
                return ResourceManager.GetString("IpPortFieldTitle", resourceCulture);
            }
        }
        
        public static string JournalTitleWindow {
            get {
                return ResourceManager.GetString("JournalTitleWindow", resourceCulture);
            }
        }
        
        public static string JumpNotConnected {
            get {
                return ResourceManager.GetString("JumpNotConnected", resourceCulture);
            }
        }
        
        public static string JumpsTitleWindow {
            get {
                return ResourceManager.GetString("JumpsTitleWindow", resourceCulture);
            }
        }
        
        public static string KeyFilesTemplate {
            get {
                return ResourceManager.GetString("KeyFilesTemplate", resourceCulture);
            }
        }
        
        public static string KeyNotSaved {
            get {
                return ResourceManager.GetString("KeyNotSaved", resourceCulture);
            }
        }
        
        public static string KeyWasSaved {
            get {
                return ResourceManager.GetString("KeyWasSaved", resourceCulture);
            }
        }
        
        public static string LabelTypeExists {
            get {
                return ResourceManager.GetString("LabelTypeExists", resourceCulture);
            }
        }
        
        public static string LabelTypeNotValid {
            get {
                return ResourceManager.GetString("LabelTypeNotValid", resourceCulture);
            }
        }
        
        public static string LastProjectsText {
            get {
                return ResourceManager.GetString("LastProjectsText", resourceCulture);
            }
        }
        
        public static string LibErrorRenameStencilEmpty {
            get {
                return ResourceManager.GetString("LibErrorRenameStencilEmpty", resourceCulture);
            }
        }
        
        public static string LibraryText {
            get {
                return ResourceManager.GetString("LibraryText", resourceCulture);
            }
        }
        
        public static string LibraryTitleWindow {
            get {
                return ResourceManager.GetString("LibraryTitleWindow", resourceCulture);
            }
        }
        
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        public static string LicensePointIO {
            get {
                return ResourceManager.GetString("LicensePointIO", resourceCulture);
            }
        }
        
        public static string LicFilesTemplate {
            get {
                return ResourceManager.GetString("LicFilesTemplate", resourceCulture);
            }
        }
        
        public static string LoaderErrorDeviceType {
            get {
                return ResourceManager.GetString("LoaderErrorDeviceType", resourceCulture);
            }
        }
        
        public static string LoaderErrorFirmwareVersion {
            get {
                return ResourceManager.GetString("LoaderErrorFirmwareVersion", resourceCulture);
            }
        }
        
        public static string LoaderErrorInvalidSystemTag {
            get {
                return ResourceManager.GetString("LoaderErrorInvalidSystemTag", resourceCulture);
            }
        }
        
        public static string LoaderErrorInvalidTaskTag {
            get {
                return ResourceManager.GetString("LoaderErrorInvalidTaskTag", resourceCulture);
            }
        }
        
        public static string LoaderErrorNoConnect {
            get {
                return ResourceManager.GetString("LoaderErrorNoConnect", resourceCulture);
            }
        }
        
        public static string LoaderErrorProjectNotSaved {
            get {
                return ResourceManager.GetString("LoaderErrorProjectNotSaved", resourceCulture);
            }
        }
        
        public static string LoaderWarningProjectDiffer {
            get {
                return ResourceManager.GetString("LoaderWarningProjectDiffer", resourceCulture);
            }
        }
        
        public static string LoaderWarningProjectLater {
            get {
                return ResourceManager.GetString("LoaderWarningProjectLater", resourceCulture);
            }
        }
        
        public static string LocaleCoreTerminated {
            get {
                return ResourceManager.GetString("LocaleCoreTerminated", resourceCulture);
            }
        }
        
        public static string LockMacroTemplateOffToolTip {
            get {
                return ResourceManager.GetString("LockMacroTemplateOffToolTip", resourceCulture);
            }
        }
        
        public static string LockMacroTemplateOnToolTip {
            get {
                return ResourceManager.GetString("LockMacroTemplateOnToolTip", resourceCulture);
            }
        }
        
        public static string LogFileName {
            get {
                return ResourceManager.GetString("LogFileName", resourceCulture);
            }
        }
        
        public static string LogFileTemplate {
            get {
                return ResourceManager.GetString("LogFileTemplate", resourceCulture);
            }
        }
        
        public static string LogTitleWindow {
            get {
                return ResourceManager.GetString("LogTitleWindow", resourceCulture);
            }
        }
        
        public static string MacroDocDblPasswordText {
            get {
                return ResourceManager.GetString("MacroDocDblPasswordText", resourceCulture);
            }
        }
        
        public static string MacroDocNewPasswordError {
            get {
                return ResourceManager.GetString("MacroDocNewPasswordError", resourceCulture);
            }
        }
        
        public static string MacroDocNewPasswordTitleWindow {
            get {
                return ResourceManager.GetString("MacroDocNewPasswordTitleWindow", resourceCulture);
            }
        }
        
        public static string MacroDocNullPasswordError {
            get {
                return ResourceManager.GetString("MacroDocNullPasswordError", resourceCulture);
            }
        }
        
        public static string MacroDocOpenPasswordTitleWindow {
            get {
                return ResourceManager.GetString("MacroDocOpenPasswordTitleWindow", resourceCulture);
            }
        }
        
        public static string MacroDocPasswordError {
            get {
                return ResourceManager.GetString("MacroDocPasswordError", resourceCulture);
            }
        }
        
        public static string MacroDocPasswordText {
            get {
                return ResourceManager.GetString("MacroDocPasswordText", resourceCulture);
            }
        }
        
        public static string MacroTemplateImportAddNew {
            get {
                return ResourceManager.GetString("MacroTemplateImportAddNew", resourceCulture);
            }
        }
        
        public static string MacroTemplateImportExistsText {
            get {
                return ResourceManager.GetString("MacroTemplateImportExistsText", resourceCulture);
            }
        }
        
        public static string MacroTemplateImportNotAdded {
            get {
                return ResourceManager.GetString("MacroTemplateImportNotAdded", resourceCulture);
            }
        }
        
        public static string MacroTemplateImportReplaceExists {
            get {
                return ResourceManager.GetString("MacroTemplateImportReplaceExists", resourceCulture);
            }
        }
        
        public static string MacroTemplatesTitleWindow {
            get {
                return ResourceManager.GetString("MacroTemplatesTitleWindow", resourceCulture);
            }
        }
        
        public static string MacroTemplateText {
            get {
                return ResourceManager.GetString("MacroTemplateText", resourceCulture);
            }
        }
        
        public static string MacroTypeInfoTitleWindow {
            get {
                return ResourceManager.GetString("MacroTypeInfoTitleWindow", resourceCulture);
            }
        }
        
        public static string MainText {
            get {
                return ResourceManager.GetString("MainText", resourceCulture);
            }
        }
        
        public static string ManifestErrorNotFind {
            get {
                return ResourceManager.GetString("ManifestErrorNotFind", resourceCulture);
            }
        }
        
        public static string ManifestFileName {
            get {
                return ResourceManager.GetString("ManifestFileName", resourceCulture);
            }
        }
        
        public static string ManifestFileTemplate {
            get {
                return ResourceManager.GetString("ManifestFileTemplate", resourceCulture);
            }
        }
        
        public static string ManifestFileText {
            get {
                return ResourceManager.GetString("ManifestFileText", resourceCulture);
            }
        }
        
        public static string ManifestNoFileError {
            get {
                return ResourceManager.GetString("ManifestNoFileError", resourceCulture);
            }
        }
        
        public static string MenuItemCopy {
            get {
                return ResourceManager.GetString("MenuItemCopy", resourceCulture);
            }
        }
        
        public static string MenuItemCut {
            get {
                return ResourceManager.GetString("MenuItemCut", resourceCulture);
            }
        }
        
        public static string MenuItemDelete {
            get {
                return ResourceManager.GetString("MenuItemDelete", resourceCulture);
            }
        }
        
        public static string MenuItemPaste {
            get {
                return ResourceManager.GetString("MenuItemPaste", resourceCulture);
            }
        }
        
        public static string MessageErrorAssemblyVersion {
            get {
                return ResourceManager.GetString("MessageErrorAssemblyVersion", resourceCulture);
            }
        }
        
        public static string MessageErrorCannotDeleteTask {
            get {
                return ResourceManager.GetString("MessageErrorCannotDeleteTask", resourceCulture);
            }
        }
        
        public static string MessageErrorConvertLogSaved {
            get {
                return ResourceManager.GetString("MessageErrorConvertLogSaved", resourceCulture);
            }
        }
        
        public static string MessageErrorDeviceVersionNotFind {
            get {
                return ResourceManager.GetString("MessageErrorDeviceVersionNotFind", resourceCulture);
            }
        }
        
        public static string MessageErrorDocumentOpen {
            get {
                return ResourceManager.GetString("MessageErrorDocumentOpen", resourceCulture);
            }
        }
        
        public static string MessageErrorFormat {
            get {
                return ResourceManager.GetString("MessageErrorFormat", resourceCulture);
            }
        }
        
        public static string MessageErrorInvalidSystemTag {
            get {
                return ResourceManager.GetString("MessageErrorInvalidSystemTag", resourceCulture);
            }
        }
        
        public static string MessageErrorNoIxmeDexFormat {
            get {
                return ResourceManager.GetString("MessageErrorNoIxmeDexFormat", resourceCulture);
            }
        }
        
        public static string MessageErrorTaskNotFind {
            get {
                return ResourceManager.GetString("MessageErrorTaskNotFind", resourceCulture);
            }
        }
        
        public static string MessageErrorTemplateCorrupt {
            get {
                return ResourceManager.GetString("MessageErrorTemplateCorrupt", resourceCulture);
            }
        }
        
        public static string MessageFilterPageTitle {
            get {
                return ResourceManager.GetString("MessageFilterPageTitle", resourceCulture);
            }
        }
        
        public static string MessageFilterText {
            get {
                return ResourceManager.GetString("MessageFilterText", resourceCulture);
            }
        }
        
        public static string MessageInfoConvertLogSaved {
            get {
                return ResourceManager.GetString("MessageInfoConvertLogSaved", resourceCulture);
            }
        }
        
        public static string MessageInfoFormat {
            get {
                return ResourceManager.GetString("MessageInfoFormat", resourceCulture);
            }
        }
        
        public static string MessageInfoProjectSaved {
            get {
                return ResourceManager.GetString("MessageInfoProjectSaved", resourceCulture);
            }
        }
        
        public static string MessageNotCorrectVersionFormat {
            get {
                return ResourceManager.GetString("MessageNotCorrectVersionFormat", resourceCulture);
            }
        }
        
        public static string MessageSuccessFormat {
            get {
                return ResourceManager.GetString("MessageSuccessFormat", resourceCulture);
            }
        }
        
        public static string MessageTimeFormat {
            get {
                return ResourceManager.GetString("MessageTimeFormat", resourceCulture);
            }
        }
        
        public static string MessageTypeErrors {
            get {
                return ResourceManager.GetString("MessageTypeErrors", resourceCulture);
            }
        }
        
        public static string MessageTypeInformation {
            get {
                return ResourceManager.GetString("MessageTypeInformation", resourceCulture);
            }
        }
        
        public static string MessageTypeSuccessfully {
            get {
                return ResourceManager.GetString("MessageTypeSuccessfully", resourceCulture);
            }
        }
        
        public static string MessageTypeWarnings {
            get {
                return ResourceManager.GetString("MessageTypeWarnings", resourceCulture);
            }
        }
        
        public static string MessageWarningAutoCorrect {
            get {
                return ResourceManager.GetString("MessageWarningAutoCorrect", resourceCulture);
            }
        }
        
        public static string MessageWarningChangeTagOrder {
            get {
                return ResourceManager.GetString("MessageWarningChangeTagOrder", resourceCulture);
            }
        }
        
        public static string MessageWarningDelParameter {
            get {
                return ResourceManager.GetString("MessageWarningDelParameter", resourceCulture);
            }
        }
        
        public static string MessageWarningFormat {
            get {
                return ResourceManager.GetString("MessageWarningFormat", resourceCulture);
            }
        }
        
        public static string MessageWarningLibImportCancel {
            get {
                return ResourceManager.GetString("MessageWarningLibImportCancel", resourceCulture);
            }
        }
        
        public static string MessageWarningNoEmptyBook {
            get {
                return ResourceManager.GetString("MessageWarningNoEmptyBook", resourceCulture);
            }
        }
        
        public static string MessageWarningOperation {
            get {
                return ResourceManager.GetString("MessageWarningOperation", resourceCulture);
            }
        }
        
        public static string MessageWarningPasteCancel {
            get {
                return ResourceManager.GetString("MessageWarningPasteCancel", resourceCulture);
            }
        }
        
        public static string MessageWarningProjectNotSaved {
            get {
                return ResourceManager.GetString("MessageWarningProjectNotSaved", resourceCulture);
            }
        }
        
        public static string MessageWarningResetLockPassword {
            get {
                return ResourceManager.GetString("MessageWarningResetLockPassword", resourceCulture);
            }
        }
        
        public static string NameTypeExistsError {
            get {
                return ResourceManager.GetString("NameTypeExistsError", resourceCulture);
            }
        }
        
        public static string NullTagOrderError {
            get {
                return ResourceManager.GetString("NullTagOrderError", resourceCulture);
            }
        }
        
        public static string OpenMacroTemplateToolTip {
            get {
                return ResourceManager.GetString("OpenMacroTemplateToolTip", resourceCulture);
            }
        }
        
        public static string OpenProjectText {
            get {
                return ResourceManager.GetString("OpenProjectText", resourceCulture);
            }
        }
        
        public static string OpenTittleWindow {
            get {
                return ResourceManager.GetString("OpenTittleWindow", resourceCulture);
            }
        }
        
        public static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        public static string Outputs {
            get {
                return ResourceManager.GetString("Outputs", resourceCulture);
            }
        }
        
        public static string PageDefaultName {
            get {
                return ResourceManager.GetString("PageDefaultName", resourceCulture);
            }
        }
        
        public static string PageErrorAddNotFind {
            get {
                return ResourceManager.GetString("PageErrorAddNotFind", resourceCulture);
            }
        }
        
        public static string PageErrorDelNotFind {
            get {
                return ResourceManager.GetString("PageErrorDelNotFind", resourceCulture);
            }
        }
        
        public static string PageErrorSwitchNotView {
            get {
                return ResourceManager.GetString("PageErrorSwitchNotView", resourceCulture);
            }
        }
        
        public static string PageText {
            get {
                return ResourceManager.GetString("PageText", resourceCulture);
            }
        }
        
        public static string ParameterCastError {
            get {
                return ResourceManager.GetString("ParameterCastError", resourceCulture);
            }
        }
        
        public static string ParameterFullFormat {
            get {
                return ResourceManager.GetString("ParameterFullFormat", resourceCulture);
            }
        }
        
        public static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        public static string ParameterSynchroTitleWindow {
            get {
                return ResourceManager.GetString("ParameterSynchroTitleWindow", resourceCulture);
            }
        }
        
        public static string ParameterTypeNoMatchError {
            get {
                return ResourceManager.GetString("ParameterTypeNoMatchError", resourceCulture);
            }
        }
        
        public static string ParameterWriteTitleWindow {
            get {
                return ResourceManager.GetString("ParameterWriteTitleWindow", resourceCulture);
            }
        }
        
        public static string PrepMask {
            get {
                return ResourceManager.GetString("PrepMask", resourceCulture);
            }
        }
        
        public static string PrepMaskGroupBox {
            get {
                return ResourceManager.GetString("PrepMaskGroupBox", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string ProjectApplyInfo {
            get {
                return ResourceManager.GetString("ProjectApplyInfo", resourceCulture);
            }
        }
        
        public static string ProjectConvertTitleWindow {
            get {
                return ResourceManager.GetString("ProjectConvertTitleWindow", resourceCulture);
            }
        }
        
        public static string ProjectFile {
            get {
                return ResourceManager.GetString("ProjectFile", resourceCulture);
            }
        }
        
        public static string ProjectID {
            get {
                return ResourceManager.GetString("ProjectID", resourceCulture);
            }
        }
        
        public static string ProjectInfoTitleWindow {
            get {
                return ResourceManager.GetString("ProjectInfoTitleWindow", resourceCulture);
            }
        }
        
        public static string ProjectLicensePageTitle {
            get {
                return ResourceManager.GetString("ProjectLicensePageTitle", resourceCulture);
            }
        }
        
        public static string ProjectLoadingPageTitle {
            get {
                return ResourceManager.GetString("ProjectLoadingPageTitle", resourceCulture);
            }
        }
        
        public static string ProjectPointIO {
            get {
                return ResourceManager.GetString("ProjectPointIO", resourceCulture);
            }
        }
        
        public static string ProjectSettingsTitleWindow {
            get {
                return ResourceManager.GetString("ProjectSettingsTitleWindow", resourceCulture);
            }
        }
        
        public static string ProjectsRegistryVal {
            get {
                return ResourceManager.GetString("ProjectsRegistryVal", resourceCulture);
            }
        }
        
        public static string ProjectSuccessSave {
            get {
                return ResourceManager.GetString("ProjectSuccessSave", resourceCulture);
            }
        }
        
        public static string ProjectVersion {
            get {
                return ResourceManager.GetString("ProjectVersion", resourceCulture);
            }
        }
        
        public static string PropertiesTitleWindow {
            get {
                return ResourceManager.GetString("PropertiesTitleWindow", resourceCulture);
            }
        }
        
        public static string PullShapeToolTip {
            get {
                return ResourceManager.GetString("PullShapeToolTip", resourceCulture);
            }
        }
        
        public static string QualityFormat {
            get {
                return ResourceManager.GetString("QualityFormat", resourceCulture);
            }
        }
        
        public static string QualityMask {
            get {
                return ResourceManager.GetString("QualityMask", resourceCulture);
            }
        }
        
        public static string QualityMaskGroupBox {
            get {
                return ResourceManager.GetString("QualityMaskGroupBox", resourceCulture);
            }
        }
        
        public static string RedoCommands {
            get {
                return ResourceManager.GetString("RedoCommands", resourceCulture);
            }
        }
        
        public static string RemanePageDoubleError {
            get {
                return ResourceManager.GetString("RemanePageDoubleError", resourceCulture);
            }
        }
        
        public static string RenamePageEmptyError {
            get {
                return ResourceManager.GetString("RenamePageEmptyError", resourceCulture);
            }
        }
        
        public static string ReplaceMacroLabel {
            get {
                return ResourceManager.GetString("ReplaceMacroLabel", resourceCulture);
            }
        }
        
        public static string ReplaceMacroUserID {
            get {
                return ResourceManager.GetString("ReplaceMacroUserID", resourceCulture);
            }
        }
        
        public static string ReplaceManualMacroName {
            get {
                return ResourceManager.GetString("ReplaceManualMacroName", resourceCulture);
            }
        }
        
        public static string RequestDeviceInfo {
            get {
                return ResourceManager.GetString("RequestDeviceInfo", resourceCulture);
            }
        }
        
        public static string RequestDeviceRestart {
            get {
                return ResourceManager.GetString("RequestDeviceRestart", resourceCulture);
            }
        }
        
        public static string RequestDevKeyDownloadBegin {
            get {
                return ResourceManager.GetString("RequestDevKeyDownloadBegin", resourceCulture);
            }
        }
        
        public static string RequestFileError {
            get {
                return ResourceManager.GetString("RequestFileError", resourceCulture);
            }
        }
        
        public static string RequestGetForcedConError {
            get {
                return ResourceManager.GetString("RequestGetForcedConError", resourceCulture);
            }
        }
        
        public static string RequestGetParamError {
            get {
                return ResourceManager.GetString("RequestGetParamError", resourceCulture);
            }
        }
        
        public static string RequestGetPrepConError {
            get {
                return ResourceManager.GetString("RequestGetPrepConError", resourceCulture);
            }
        }
        
        public static string RequestGoNextStep {
            get {
                return ResourceManager.GetString("RequestGoNextStep", resourceCulture);
            }
        }
        
        public static string RequestGoNextStepError {
            get {
                return ResourceManager.GetString("RequestGoNextStepError", resourceCulture);
            }
        }
        
        public static string RequestLicenseInfo {
            get {
                return ResourceManager.GetString("RequestLicenseInfo", resourceCulture);
            }
        }
        
        public static string RequestLicenseUploadBegin {
            get {
                return ResourceManager.GetString("RequestLicenseUploadBegin", resourceCulture);
            }
        }
        
        public static string RequestPassTo {
            get {
                return ResourceManager.GetString("RequestPassTo", resourceCulture);
            }
        }
        
        public static string RequestPassToError {
            get {
                return ResourceManager.GetString("RequestPassToError", resourceCulture);
            }
        }
        
        public static string RequestProjectApply {
            get {
                return ResourceManager.GetString("RequestProjectApply", resourceCulture);
            }
        }
        
        public static string RequestProjectInfo {
            get {
                return ResourceManager.GetString("RequestProjectInfo", resourceCulture);
            }
        }
        
        public static string RequestProjectUndo {
            get {
                return ResourceManager.GetString("RequestProjectUndo", resourceCulture);
            }
        }
        
        public static string RequestProjectUploadBegin {
            get {
                return ResourceManager.GetString("RequestProjectUploadBegin", resourceCulture);
            }
        }
        
        public static string RequestResetForcedCon {
            get {
                return ResourceManager.GetString("RequestResetForcedCon", resourceCulture);
            }
        }
        
        public static string RequestResetForcedConError {
            get {
                return ResourceManager.GetString("RequestResetForcedConError", resourceCulture);
            }
        }
        
        public static string RequestSetForcedCon {
            get {
                return ResourceManager.GetString("RequestSetForcedCon", resourceCulture);
            }
        }
        
        public static string RequestSetForcedConError {
            get {
                return ResourceManager.GetString("RequestSetForcedConError", resourceCulture);
            }
        }
        
        public static string RequestSetParam {
            get {
                return ResourceManager.GetString("RequestSetParam", resourceCulture);
            }
        }
        
        public static string RequestSetParamError {
            get {
                return ResourceManager.GetString("RequestSetParamError", resourceCulture);
            }
        }
        
        public static string RequestSetPrepCon {
            get {
                return ResourceManager.GetString("RequestSetPrepCon", resourceCulture);
            }
        }
        
        public static string RequestSetPrepConError {
            get {
                return ResourceManager.GetString("RequestSetPrepConError", resourceCulture);
            }
        }
        
        public static string SaveFileQuestion {
            get {
                return ResourceManager.GetString("SaveFileQuestion", resourceCulture);
            }
        }
        
        public static string SaveText {
            get {
                return ResourceManager.GetString("SaveText", resourceCulture);
            }
        }
        
        public static string SaveToDeviceToolTip {
            get {
                return ResourceManager.GetString("SaveToDeviceToolTip", resourceCulture);
            }
        }
        
        public static string SaveToProjectToolTip {
            get {
                return ResourceManager.GetString("SaveToProjectToolTip", resourceCulture);
            }
        }
        
        public static string SelectFileToolTip {
            get {
                return ResourceManager.GetString("SelectFileToolTip", resourceCulture);
            }
        }
        
        public static string SettingsNoClassError {
            get {
                return ResourceManager.GetString("SettingsNoClassError", resourceCulture);
            }
        }
        
        public static string ShapeHasDataMessage {
            get {
                return ResourceManager.GetString("ShapeHasDataMessage", resourceCulture);
            }
        }
        
        public static string ShapeMoreSelectedMessage {
            get {
                return ResourceManager.GetString("ShapeMoreSelectedMessage", resourceCulture);
            }
        }
        
        public static string ShapeRotatedMessage {
            get {
                return ResourceManager.GetString("ShapeRotatedMessage", resourceCulture);
            }
        }
        
        public static string SimulatorText {
            get {
                return ResourceManager.GetString("SimulatorText", resourceCulture);
            }
        }
        
        public static string SimulatorTextB {
            get {
                return ResourceManager.GetString("SimulatorTextB", resourceCulture);
            }
        }
        
        public static string SourceJmpFormat {
            get {
                return ResourceManager.GetString("SourceJmpFormat", resourceCulture);
            }
        }
        
        public static string StartBookConvertation {
            get {
                return ResourceManager.GetString("StartBookConvertation", resourceCulture);
            }
        }
        
        public static string StartLibraryConvertation {
            get {
                return ResourceManager.GetString("StartLibraryConvertation", resourceCulture);
            }
        }
        
        public static string StartMacroTemplateConvertation {
            get {
                return ResourceManager.GetString("StartMacroTemplateConvertation", resourceCulture);
            }
        }
        
        public static string StartProjectConvertation {
            get {
                return ResourceManager.GetString("StartProjectConvertation", resourceCulture);
            }
        }
        
        public static string StencilNameTitleWindow {
            get {
                return ResourceManager.GetString("StencilNameTitleWindow", resourceCulture);
            }
        }
        
        public static string StencilNoTransferError {
            get {
                return ResourceManager.GetString("StencilNoTransferError", resourceCulture);
            }
        }
        
        public static string StyleGridDot {
            get {
                return ResourceManager.GetString("StyleGridDot", resourceCulture);
            }
        }
        
        public static string StyleGridLine {
            get {
                return ResourceManager.GetString("StyleGridLine", resourceCulture);
            }
        }
        
        public static string SwitchSelectedToolTip {
            get {
                return ResourceManager.GetString("SwitchSelectedToolTip", resourceCulture);
            }
        }
        
        public static string Tag {
            get {
                return ResourceManager.GetString("Tag", resourceCulture);
            }
        }
        
        public static string TagNotTransferError {
            get {
                return ResourceManager.GetString("TagNotTransferError", resourceCulture);
            }
        }
        
        public static string TagType {
            get {
                return ResourceManager.GetString("TagType", resourceCulture);
            }
        }
        
        public static string TagTypeName {
            get {
                return ResourceManager.GetString("TagTypeName", resourceCulture);
            }
        }
        
        public static string TakeShapeToolTip {
            get {
                return ResourceManager.GetString("TakeShapeToolTip", resourceCulture);
            }
        }
        
        public static string TargetJmpFormat {
            get {
                return ResourceManager.GetString("TargetJmpFormat", resourceCulture);
            }
        }
        
        public static string TaskDescriptionFormat {
            get {
                return ResourceManager.GetString("TaskDescriptionFormat", resourceCulture);
            }
        }
        
        public static string TaskNoTransferError {
            get {
                return ResourceManager.GetString("TaskNoTransferError", resourceCulture);
            }
        }
        
        public static string TextBadQuality {
            get {
                return ResourceManager.GetString("TextBadQuality", resourceCulture);
            }
        }
        
        public static string TextGoodQuality {
            get {
                return ResourceManager.GetString("TextGoodQuality", resourceCulture);
            }
        }
        
        public static string TextInversion {
            get {
                return ResourceManager.GetString("TextInversion", resourceCulture);
            }
        }
        
        public static string TextItemFormat {
            get {
                return ResourceManager.GetString("TextItemFormat", resourceCulture);
            }
        }
        
        public static string TextMaskAlgoritm {
            get {
                return ResourceManager.GetString("TextMaskAlgoritm", resourceCulture);
            }
        }
        
        public static string TextMaskOverflow {
            get {
                return ResourceManager.GetString("TextMaskOverflow", resourceCulture);
            }
        }
        
        public static string TextMaskSource {
            get {
                return ResourceManager.GetString("TextMaskSource", resourceCulture);
            }
        }
        
        public static string TextMaskValueForce {
            get {
                return ResourceManager.GetString("TextMaskValueForce", resourceCulture);
            }
        }
        
        public static string TextQuality {
            get {
                return ResourceManager.GetString("TextQuality", resourceCulture);
            }
        }
        
        public static string TextValue {
            get {
                return ResourceManager.GetString("TextValue", resourceCulture);
            }
        }
        
        public static string TraceByTagOn {
            get {
                return ResourceManager.GetString("TraceByTagOn", resourceCulture);
            }
        }
        
        public static string TraceByTimeOn {
            get {
                return ResourceManager.GetString("TraceByTimeOn", resourceCulture);
            }
        }
        
        public static string TraceOff {
            get {
                return ResourceManager.GetString("TraceOff", resourceCulture);
            }
        }
        
        public static string TraceOffError {
            get {
                return ResourceManager.GetString("TraceOffError", resourceCulture);
            }
        }
        
        public static string TraceOnError {
            get {
                return ResourceManager.GetString("TraceOnError", resourceCulture);
            }
        }
        
        public static string TracePaused {
            get {
                return ResourceManager.GetString("TracePaused", resourceCulture);
            }
        }
        
        public static string TraceRealtimeOn {
            get {
                return ResourceManager.GetString("TraceRealtimeOn", resourceCulture);
            }
        }
        
        public static string True {
            get {
                return ResourceManager.GetString("True", resourceCulture);
            }
        }
        
        public static string UndoCommands {
            get {
                return ResourceManager.GetString("UndoCommands", resourceCulture);
            }
        }
        
        public static string UnsupportedImageFormatError {
            get {
                return ResourceManager.GetString("UnsupportedImageFormatError", resourceCulture);
            }
        }
        
        public static string ValueFormat {
            get {
                return ResourceManager.GetString("ValueFormat", resourceCulture);
            }
        }
        
        public static string VersionTextD {
            get {
                return ResourceManager.GetString("VersionTextD", resourceCulture);
            }
        }
        
        public static string WarningCaption {
            get {
                return ResourceManager.GetString("WarningCaption", resourceCulture);
            }
        }
        
        public static string WorkDeviceTitleWindow {
            get {
                return ResourceManager.GetString("WorkDeviceTitleWindow", resourceCulture);
            }
        }
    }
}
