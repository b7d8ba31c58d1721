/*
 * Backs a WPF pen picker popup that binds to itself and edits a drawing editor's pen color,
 * thickness and line style. The standard palette comes from the Colors setter, and assigning
 * Editor then fills 16 or more custom color slots from the drawing's pens. Each time the popup
 * opens, popup_Opened pre-selects the thickness, style and swatch matching the active pen or the
 * first selected shape that has a pen. The isSelected flag keeps those programmatic selections
 * from being sent back to the editor; only a mouse press on an item lets a later SelectedThick or
 * SelectedStyle change call the editor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Media;
using Color = System.Windows.Media.Color;
using Pen = Drawio.Media.Pen;

namespace Drawio
{
    /// <summary>
    /// PenPicker.xaml 的交互逻辑
    /// </summary>
    public partial class PenPicker : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name so bindings set up through DataContext
        /// refresh.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #region //调色板属性

        /// <summary>
        /// 调色板的颜色
        /// </summary>
        private string[] stdColors = { };
        /// <summary>
        /// 标准颜色调色板
        /// </summary>
        public string[] Colors
        {
            get { return stdColors; }
            set
            {
                // The raw strings are kept so the Editor setter can test pen colors against them
                // by exact text.
                stdColors = value;
                Brushes.Clear();
                foreach (string str in stdColors)
                {
                    Brushes.Add(new Rectangle { Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(str)) });
                }
                // Integer division counts only full rows of 8, so 40 colors gives 5 rows and a
                // height of 90, 12 colors gives 1 row (18), and an empty array gives 0.
                int rows = stdColors.Length / 8;
                ColorsPanelHeight = rows * 18;
            }
        }

        /// <summary>
        /// 调色板面板高度
        /// </summary>
        public double ColorsPanelHeight
        {
            get { return colorsPanelHeight; }
            set
            {
                colorsPanelHeight = value;
                OnPropertyChanged("ColorsPanelHeight");
            }
        }

        /// <summary>
        /// 颜色面板高度，默认显示5行
        /// </summary>
        private double colorsPanelHeight = 90;

        /// <summary>
        /// 自定义颜色
        /// </summary>
        private List<string> customColors = new List<string>();

        /// <summary>
        /// 粗细集合
        /// </summary>
        public ObservableCollection<ThickView> Thicks { get; private set; } = new ObservableCollection<ThickView>();

        #endregion

        public ObservableCollection<StyleView> Styles { get; private set; } = new ObservableCollection<StyleView>();
        /// <summary>
        /// The list index becomes the LineType value in the constructor, and popup_Opened indexes
        /// Styles by (int)LineType, so this order must match the enum.
        /// </summary>
        private readonly List<DoubleCollection> styles = new List<DoubleCollection>
        {
            null,
            new DoubleCollection(LineTypeCollections.Dash5x5),
            new DoubleCollection(LineTypeCollections.Dash3x3),
            new DoubleCollection(LineTypeCollections.DashDot)
        };
        /// <summary>
        /// 颜色结构
        /// </summary>
        public ObservableCollection<Rectangle> Brushes { get; set; } = new ObservableCollection<Rectangle>();
        /// <summary>
        /// 自定义颜色结构
        /// </summary>
        public ObservableCollection<Rectangle> CustomBrushes { get; set; } = new ObservableCollection<Rectangle>();

        public PenPicker()
        {
            InitializeComponent();
            // The XAML bindings resolve against this control's own properties.
            DataContext = this;

            #region 初始化自定义调色板
            // Starts with 16 white custom slots; the Editor setter overwrites them from index 0.
            for (int i = 0; i < 16; i++)
            {
                customColors.Add("#FFFFFFFF");
            }

            foreach (string str in customColors)
            {
                CustomBrushes.Add(new Rectangle { Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(str)) });
            }
            #endregion

            // Thicknesses 1 to 5, so Thicks[n - 1] holds thickness n, which popup_Opened relies
            // on.
            for (int i = 1; i <= 5; i++)
            {
                Thicks.Add(new ThickView { Thick = i, Title = $"{i}" });
            }
            for (int i = 0; i < styles.Count; i++)
            {
                Styles.Add(new StyleView { Title = $"{i + 1}", DashArray = styles[i], LineType = (LineType)i });
            }
        }

        private DrawingEditor _editor;
        /// <summary>
        /// 绑定编辑器
        /// </summary>
        public DrawingEditor Editor
        {
            get { return _editor; }
            set
            {
                // Detaches from the previous editor so its events no longer update this picker.
                if (_editor != null)
                {
                    _editor.OnSelected -= _editor_OnSelected;
                    _editor.OnActivePenChanged -= _editor_OnActivePenChange;
                }
                _editor = value;
                if (_editor != null)
                {
                    // Sets the field directly, so no ActiveBrush change notification is raised
                    // here.
                    activeBrush = new SolidColorBrush(_editor.ActivePen.Color.ToSys());

                    int i = 0;
                    // Colors should be assigned before Editor; otherwise stdColors is empty and
                    // every pen color lands in a custom slot.
                    foreach (Pen pen in _editor.drawing.Pens)
                    {

                        string stdBrushString = "#" + pen.Color.ToHexString();

                        // The match is exact text, so it only succeeds if ToHexString yields the
                        // same casing and digit layout as the palette strings.
                        if (!stdColors.Contains(stdBrushString))
                        {
                            // Past 16 non-standard pens, a new slot is appended, and the following
                            // two lines then overwrite that same new slot. Pens sharing a color
                            // each take their own slot, and slots beyond the last filled one keep
                            // their earlier colors.
                            if (i >= 16)
                            {
                                CustomBrushes.Add(new Rectangle { Fill = new SolidColorBrush(pen.Color.ToSys()) });
                                customColors.Add(stdBrushString);
                            }
                            customColors[i] = stdBrushString;
                            CustomBrushes[i].Fill = new SolidColorBrush(pen.Color.ToSys());
                            i++;
                        }

                    }
                    _editor.OnSelected += _editor_OnSelected;
                    _editor.OnActivePenChanged += _editor_OnActivePenChange;
                }
            }
        }

        /// <summary>
        /// 选中粗细
        /// </summary>
        public ThickView SelectedThick
        {
            get { return selectedThick; }
            set
            {
                selectedThick = value;
                OnPropertyChanged("SelectedThick");
                // False while popup_Opened is pre-selecting, so opening the popup does not push
                // its own selection back to the editor.
                if (isSelected)
                {
                    popup.IsOpen = false;
                    // Only thickness is passed; the two nulls fill the editor's other parameters.
                    _editor.ChangePenThickness(selectedThick.Thick, null, null);
                }
            }
        }

        /// <summary>
        /// 是否可以更改粗细
        /// </summary>
        public bool CanChangeThickness
        {
            get { return canChangeThickness; }
            set
            {
                canChangeThickness = value;
                OnPropertyChanged("CanChangeThickness");
            }
        }

        /// <summary>
        /// 被选中的点线样式
        /// </summary>
        public StyleView SelectedStyle
        {
            get { return selectedStyle; }
            set
            {
                selectedStyle = value;
                OnPropertyChanged("SelectedStyle");
                if (isSelected)
                {
                    popup.IsOpen = false;
                    // The null fills the editor's second parameter.
                    _editor.ChangePenStyle(selectedStyle.LineType, null);
                }
            }
        }

        /// <summary>
        /// 是否能改变线类型
        /// </summary>
        public bool CanChangeStyle
        {
            get { return canChangeStyle; }
            set { canChangeStyle = value; OnPropertyChanged("CanChangeStyle"); }
        }

        /// <summary>
        /// 被选中的颜色
        /// </summary>
        public Rectangle SelectedBrush
        {
            get { return selectedBrush; }
            set
            {
                selectedBrush = value;
                OnPropertyChanged("SelectedBrush");
            }
        }

        /// <summary>
        /// 是否可以更改颜色
        /// </summary>
        public bool CanChangeColor
        {
            get { return canChangeColor; }
            set { canChangeColor = value; OnPropertyChanged("CanChangeColor"); }
        }

        /// <summary>
        /// 被选中的自定义颜色
        /// </summary>
        public Rectangle SelectedCustomBrush
        {
            get { return selectedCustomBrush; }
            set { selectedCustomBrush = value; OnPropertyChanged("SelectedCustomBrush"); }
        }

        /// <summary>
        /// 激活颜色
        /// </summary>
        public SolidColorBrush ActiveBrush
        {
            get { return activeBrush; }
            set
            {
                activeBrush = value;
                OnPropertyChanged("ActiveBrush");
            }
        }

        /// <summary>
        /// 是否透明
        /// </summary>
        public bool IsTransparent
        {
            get { return isTransparent; }
            set
            {
                // Notifies only on a real change.
                if (isTransparent != value)
                {
                    isTransparent = value;
                    OnPropertyChanged("IsTransparent");
                }
            }
        }

        private void _editor_OnSelected(object sender, EventArgs e)
        {
            // Shows the color of the first selected shape that has a pen, and falls back to the
            // active pen when none has one.
            var shape = _editor.selected.Where(s => s.Pen != null).FirstOrDefault();
            if (shape == null)
            {
                ActiveBrush = new SolidColorBrush(_editor.ActivePen.Color.ToSys());
            }
            else
            {
                ActiveBrush = new SolidColorBrush(shape.Pen.Color.ToSys());
            }
            // Re-raises CanChangeStyle without changing its value so bindings re-read it after the
            // selection changes.
            OnPropertyChanged("CanChangeStyle");
        }
        private void _editor_OnActivePenChange(object sender, EventArgs e)
        {
            ActiveBrush = new SolidColorBrush(_editor.ActivePen.Color.ToSys());
        }

        /// <summary>
        /// 调色板颜色选中事件
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var rect = sender as Rectangle;
            Color selectedColor = ((SolidColorBrush)rect.Fill).Color;
            popup.IsOpen = false;
            // Shows the clicked color at once; both callbacks then set ActiveBrush to whatever
            // color the editor passes back.
            ActiveBrush = rect.Fill as SolidColorBrush;
            _editor.ChangePenColor(selectedColor.ToDrawio(), new Action<Drawio.Media.Color>(c =>
            {
                ActiveBrush = new SolidColorBrush(c.ToSys());
            }), new Action<Drawio.Media.Color>(c =>
            {
                ActiveBrush = new SolidColorBrush(c.ToSys());
            }));

        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's Transparent is ARGB 0,255,255,255, which is the #00FFFFFF text popup_Opened
            // checks to tick the transparent option.
            Color selectedColor = System.Windows.Media.Colors.Transparent;
            popup.IsOpen = false;
            _editor.ChangePenColor(selectedColor.ToDrawio(), null, null);
        }


        private void popup_Opened(object sender, EventArgs e)
        {
            // Resetting every selection first lets only one color be marked per opening.
            IsTransparent = false;    //一次打开popup只允许选择一种颜色
            SelectedBrush = null;
            SelectedCustomBrush = null;
            // Cleared before the setters below run, so they update the display without calling the
            // editor.
            isSelected = false;
            CanChangeColor = _editor.CanChangePenColor();
            CanChangeThickness = _editor.CanChangePenThickness();
            CanChangeStyle = _editor.CanChangePenStyle();
            //这里每次打开popup都需要更改，用on属性更改，会遇到未选择任何shape时不能更改颜色的问题
            //而且这样会再次触发colorselected事件，所以需要取消选择事件信号

            if (_editor.selected.Count == 0)
            {

                // The cast truncates, so 2.7 selects thickness 2; values below 1 or above 5 leave
                // no thickness selected.
                int thicks = (int)_editor.ActivePen.Thickness;
                SelectedThick = thicks >= 1 && thicks <= Thicks.Count ? Thicks[thicks - 1] : null;

                LineType lineType = _editor.ActivePen.LineType;
                SelectedStyle = Styles[(int)lineType];

                string pensColor = "#" + _editor.ActivePen.Color.ToHexString();
                // When transparent, the swatch lookup is skipped and no palette entry is marked.
                IsTransparent = pensColor.Equals("#00FFFFFF");
                if (IsTransparent)
                {
                    return;
                }

                // WPF Color.ToString gives #AARRGGBB, so a match needs ToHexString to produce the
                // same eight digits. The standard palette is searched first, then the custom
                // slots, and if neither matches, no swatch is selected.
                SelectedBrush = Brushes.Where(b => ((SolidColorBrush)b.Fill).Color.ToString().Equals(pensColor)).FirstOrDefault();
                if (SelectedBrush != null) { return; }

                SelectedCustomBrush = CustomBrushes.Where(b => ((SolidColorBrush)b.Fill).Color.ToString().Equals(pensColor)).FirstOrDefault();
                if (SelectedCustomBrush != null) { return; }

            }
            else
            {

                // Uses the first selected shape that has a pen; if none has one, nothing is
                // pre-selected.
                Pen pen = _editor.selected.Where(s => s.Pen != null).FirstOrDefault()?.Pen;
                if (pen != null)
                {
                    int thicks = (int)pen.Thickness;
                    SelectedThick = thicks >= 1 && thicks <= Thicks.Count ? Thicks[thicks - 1] : null;

                    SelectedStyle = Styles[(int)pen.LineType];

                    string pensColor = "#" + pen.Color.ToHexString();
                    IsTransparent = pensColor.Equals("#00FFFFFF");
                    if (IsTransparent)
                    {
                        return;
                    }

                    SelectedBrush = Brushes.Where(b => ((SolidColorBrush)b.Fill).Color.ToString().Equals(pensColor)).FirstOrDefault();
                    if (SelectedBrush != null) { return; }

                    SelectedCustomBrush = CustomBrushes.Where(b => ((SolidColorBrush)b.Fill).Color.ToString().Equals(pensColor)).FirstOrDefault();
                    if (SelectedCustomBrush != null) { return; }
                }
            }
        }
        /// <summary>
        /// 弹出面板关闭事件
        /// </summary>
        private void popup_Closed(object sender, EventArgs e)
        {

        }

        private ICommand currentCommand;
        public ICommand CurrentCommand
        {
            get
            {
                // Created once and cached; it applies the currently shown ActiveBrush color to the
                // editor.
                return currentCommand ?? (currentCommand = new RelayCommand(p =>
                {
                    Editor.ChangePenColor(activeBrush.Color.ToDrawio(), null, null);

                }, p =>
                {
                    // The null-conditional makes the comparison null > 0, which is false, so the
                    // command is disabled with no editor or with no selection.
                    return (Editor?.selected.Count > 0);
                }));
            }
        }
        /// <summary>
        /// 选中线类型或粗细的标记
        /// </summary>
        private bool isSelected;

        private ThickView selectedThick;
        private bool canChangeThickness;
        private StyleView selectedStyle;
        private bool canChangeStyle;
        private Rectangle selectedBrush;
        private bool canChangeColor;
        private Rectangle selectedCustomBrush;
        private SolidColorBrush activeBrush;
        private bool isTransparent;

        /// <summary>
        /// Set when an item is pressed and stays true until the popup opens again, so the selection
        /// change that follows the click reaches the editor.
        /// </summary>
        private void Selectd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isSelected = true;
        }

    }
}
