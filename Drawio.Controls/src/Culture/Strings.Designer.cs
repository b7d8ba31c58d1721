namespace Drawio.Culture {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Drawio.Culture.Strings", typeof(Strings).Assembly);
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
        ///   Ищет локализованную строку, похожую на Применить.
        /// </summary>
        public static string BtnCaptionApply {
            get {
                return ResourceManager.GetString("BtnCaptionApply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить.
        /// </summary>
        public static string BtnCaptionCancel {
            get {
                return ResourceManager.GetString("BtnCaptionCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string BtnCaptionSave {
            get {
                return ResourceManager.GetString("BtnCaptionSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цвета.
        /// </summary>
        public static string ColorsText {
            get {
                return ResourceManager.GetString("ColorsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вид разделительной линии.
        /// </summary>
        public static string DashText {
            get {
                return ResourceManager.GetString("DashText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В черчении есть графические объекты (фигуры)
        ///.
        /// </summary>
        public static string ExistsGraphicsObjectsMessage {
            get {
                return ResourceManager.GetString("ExistsGraphicsObjectsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл существует.
        /// </summary>
        public static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Другие цвета.
        /// </summary>
        public static string MoreColorsText {
            get {
                return ResourceManager.GetString("MoreColorsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаг сетки (мм).
        /// </summary>
        public static string PageGridStep {
            get {
                return ResourceManager.GetString("PageGridStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Высота страницы (мм).
        /// </summary>
        public static string PageHeight {
            get {
                return ResourceManager.GetString("PageHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Высота страницы составляет менее 10 миллиметров..
        /// </summary>
        public static string PageHeightLessMessage {
            get {
                return ResourceManager.GetString("PageHeightLessMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Высота страницы составляет более 5000 миллиметров..
        /// </summary>
        public static string PageHeightMoreMessage {
            get {
                return ResourceManager.GetString("PageHeightMoreMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя страницы.
        /// </summary>
        public static string PageName {
            get {
                return ResourceManager.GetString("PageName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер области выбора (пиксел).
        /// </summary>
        public static string PagePickSize {
            get {
                return ResourceManager.GetString("PagePickSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свойства страницы.
        /// </summary>
        public static string PagePropertiesWindowTitle {
            get {
                return ResourceManager.GetString("PagePropertiesWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ширина страницы (мм).
        /// </summary>
        public static string PageWidth {
            get {
                return ResourceManager.GetString("PageWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ширина страницы составляет менее 10 миллиметров..
        /// </summary>
        public static string PageWidthLessMessage {
            get {
                return ResourceManager.GetString("PageWidthLessMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ширина страницы составляет более 5000 миллиметров..
        /// </summary>
        public static string PageWidthMoreMessage {
            get {
                return ResourceManager.GetString("PageWidthMoreMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        public static string PrintDialogName {
            get {
                return ResourceManager.GetString("PrintDialogName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Путь.
        /// </summary>
        public static string PrintDialogPath {
            get {
                return ResourceManager.GetString("PrintDialogPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать чертежа.
        /// </summary>
        public static string PrintWindowTitle {
            get {
                return ResourceManager.GetString("PrintWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить image страницы.
        /// </summary>
        public static string SavePageImageTitle {
            get {
                return ResourceManager.GetString("SavePageImageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Толщина линии.
        /// </summary>
        public static string ThicknessText {
            get {
                return ResourceManager.GetString("ThicknessText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прозрачный.
        /// </summary>
        public static string TransparentText {
            get {
                return ResourceManager.GetString("TransparentText", resourceCulture);
            }
        }
    }
}
