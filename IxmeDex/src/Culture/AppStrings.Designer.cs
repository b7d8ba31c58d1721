namespace IxmeDex.Culture {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppStrings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxmeDex.Culture.AppStrings", typeof(AppStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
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
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на О программе IxmeDex.
        ///
        ///версия файла : %version%
        ///версия продукта : %version%
        ///
        ///Авторское право: %copyright%
        ///
        ///Модуль IxmeDex включает:
        ///- Diadem Library
        ///- DiademLib.dll из TrayNotify
        ///- SoftLogic Library
        ///- Diadem Config Library
        ///- WpfMath Library.
        /// </summary>
        public static string AboutText1 {
            get {
                return ResourceManager.GetString("AboutText1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на О программе.
        /// </summary>
        public static string AboutText2 {
            get {
                return ResourceManager.GetString("AboutText2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на IxmeDex.
        /// </summary>
        public static string AboutTitleWindow {
            get {
                return ResourceManager.GetString("AboutTitleWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Модуль IxmeDex %version% загружен..
        /// </summary>
        public static string ApplicationLoaded {
            get {
                return ResourceManager.GetString("ApplicationLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на IxmeDex.
        /// </summary>
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на IxmeDex.
        /// </summary>
        public static string ApplicationTitle {
            get {
                return ResourceManager.GetString("ApplicationTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Диаграммы.
        /// </summary>
        public static string BottomWindowTitle {
            get {
                return ResourceManager.GetString("BottomWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Рабочий стол.
        /// </summary>
        public static string CenterWindowTitle {
            get {
                return ResourceManager.GetString("CenterWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на фабрика информационных моделей IxmeDex.
        /// </summary>
        public static string CompanyName {
            get {
                return ResourceManager.GetString("CompanyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Файл конфигурации %config_name% загружен..
        /// </summary>
        public static string ConfigFileLoaded {
            get {
                return ResourceManager.GetString("ConfigFileLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Copyright © (IxmeDex) 2020 - %Year%.
        /// </summary>
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Устройства.
        /// </summary>
        public static string DeviceControl {
            get {
                return ResourceManager.GetString("DeviceControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Копировать.
        /// </summary>
        public static string EditCopy {
            get {
                return ResourceManager.GetString("EditCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Копировать выделенное в буфер обмена.
        /// </summary>
        public static string EditCopyToolTip {
            get {
                return ResourceManager.GetString("EditCopyToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вырезать.
        /// </summary>
        public static string EditCut {
            get {
                return ResourceManager.GetString("EditCut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вырезать выделенное в буфер обмена.
        /// </summary>
        public static string EditCutToolTip {
            get {
                return ResourceManager.GetString("EditCutToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Удалить.
        /// </summary>
        public static string EditDelete {
            get {
                return ResourceManager.GetString("EditDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Удалить выделенное.
        /// </summary>
        public static string EditDeleteToolTip {
            get {
                return ResourceManager.GetString("EditDeleteToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Страница &quot;Правка&quot;.
        /// </summary>
        public static string EditPage {
            get {
                return ResourceManager.GetString("EditPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вставить.
        /// </summary>
        public static string EditPaste {
            get {
                return ResourceManager.GetString("EditPaste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вставить из буфера обмена.
        /// </summary>
        public static string EditPasteToolTip {
            get {
                return ResourceManager.GetString("EditPasteToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Повторить.
        /// </summary>
        public static string EditRedo {
            get {
                return ResourceManager.GetString("EditRedo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вернуть.
        /// </summary>
        public static string EditRedoToolTip {
            get {
                return ResourceManager.GetString("EditRedoToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Выделить всё.
        /// </summary>
        public static string EditSelectAll {
            get {
                return ResourceManager.GetString("EditSelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Отменить.
        /// </summary>
        public static string EditUndo {
            get {
                return ResourceManager.GetString("EditUndo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Отменить предыдущее действие.
        /// </summary>
        public static string EditUndoToolTip {
            get {
                return ResourceManager.GetString("EditUndoToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Условия использования.
        /// </summary>
        public static string EULAPageLinkText {
            get {
                return ResourceManager.GetString("EULAPageLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Закрыть.
        /// </summary>
        public static string FileClose {
            get {
                return ResourceManager.GetString("FileClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Выход.
        /// </summary>
        public static string FileExit {
            get {
                return ResourceManager.GetString("FileExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Информация о файле.
        /// </summary>
        public static string FileInfo {
            get {
                return ResourceManager.GetString("FileInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Создать.
        /// </summary>
        public static string FileNew {
            get {
                return ResourceManager.GetString("FileNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Создать файл-документ.
        /// </summary>
        public static string FileNewToolTip {
            get {
                return ResourceManager.GetString("FileNewToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Открыть.
        /// </summary>
        public static string FileOpen {
            get {
                return ResourceManager.GetString("FileOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Открыть файл-документ.
        /// </summary>
        public static string FileOpenToolTip {
            get {
                return ResourceManager.GetString("FileOpenToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Параметры страницы....
        /// </summary>
        public static string FilePageSetup {
            get {
                return ResourceManager.GetString("FilePageSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Печать....
        /// </summary>
        public static string FilePrint {
            get {
                return ResourceManager.GetString("FilePrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить.
        /// </summary>
        public static string FileSave {
            get {
                return ResourceManager.GetString("FileSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить всё.
        /// </summary>
        public static string FileSaveAll {
            get {
                return ResourceManager.GetString("FileSaveAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить все модули конфигурации в папке &quot;configs&quot;.
        /// </summary>
        public static string FileSaveAllToolTip {
            get {
                return ResourceManager.GetString("FileSaveAllToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить как.
        /// </summary>
        public static string FileSaveAs {
            get {
                return ResourceManager.GetString("FileSaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить как изображение....
        /// </summary>
        public static string FileSavePageImage {
            get {
                return ResourceManager.GetString("FileSavePageImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить файл-документ.
        /// </summary>
        public static string FileSaveToolTip {
            get {
                return ResourceManager.GetString("FileSaveToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на О программе....
        /// </summary>
        public static string HelpSoftwareAbout {
            get {
                return ResourceManager.GetString("HelpSoftwareAbout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Конфигурация.
        /// </summary>
        public static string LeftWindowTitle {
            get {
                return ResourceManager.GetString("LeftWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Лицензионное соглашение.
        /// </summary>
        public static string MainPageLinkText {
            get {
                return ResourceManager.GetString("MainPageLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Модуль IxmeDex %version% загружен..
        /// </summary>
        public static string MainWindowCreated {
            get {
                return ResourceManager.GetString("MainWindowCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Правка.
        /// </summary>
        public static string MenuEdit {
            get {
                return ResourceManager.GetString("MenuEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Файл.
        /// </summary>
        public static string MenuFile {
            get {
                return ResourceManager.GetString("MenuFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Сохранить конфигурацию в выбранный файл.
        /// </summary>
        public static string MenuFileSaveToolTip {
            get {
                return ResourceManager.GetString("MenuFileSaveToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Справка.
        /// </summary>
        public static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Последние файлы.
        /// </summary>
        public static string MenuLastFiles {
            get {
                return ResourceManager.GetString("MenuLastFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Служебные.
        /// </summary>
        public static string MenuService {
            get {
                return ResourceManager.GetString("MenuService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Вид.
        /// </summary>
        public static string MenuView {
            get {
                return ResourceManager.GetString("MenuView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Показать конфигурацию в Логической библиотеке.
        /// </summary>
        public static string MoveToLib {
            get {
                return ResourceManager.GetString("MoveToLib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на IxmeDex.
        /// </summary>
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Библиотека.
        /// </summary>
        public static string RightWindowTitle {
            get {
                return ResourceManager.GetString("RightWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Модуль Diadem SoftLogic 1.0.5279.1 инициализирован..
        /// </summary>
        public static string SoftLogicModuleInitialized {
            get {
                return ResourceManager.GetString("SoftLogicModuleInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на Файл конфигурации %config_name% был сконвертирован по стандарту 1.0..
        /// </summary>
        public static string VersionConvert {
            get {
                return ResourceManager.GetString("VersionConvert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Выполняет поиск локализованной строки, похожей на версия модуля: %version%.
        /// </summary>
        public static string VersionTitle {
            get {
                return ResourceManager.GetString("VersionTitle", resourceCulture);
            }
        }
    }
}
