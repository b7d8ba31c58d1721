/*
 * Hosts the home page tabs: one HomeVM per child view model, in the order given, with the first
 * one selected at start. Choosing a view sets Visible to true on each child whose Mode matches and
 * to false on all others. For HomeOpenViewModel, becoming visible reloads its file list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxmeDex.ViewModels
{
    public class HomeViewModel : ViewModel
    {
        private List<IHomeViewModel> childViewModels;
        private HomeVM selectedView;

        public ObservableCollection<HomeVM> Views { get; private set;} = new ObservableCollection<HomeVM>();

        /// <summary>
        /// At least one child is needed, because Views[0] is selected at once. Selecting it makes
        /// the matching child visible.
        /// </summary>
        public HomeViewModel(params IHomeViewModel[] param)
        {
            childViewModels = new List<IHomeViewModel>(param);          
            childViewModels.ForEach(c =>
            {
                Views.Add(new HomeVM(c));
            });
            SelectedView = Views[0];
        }

        public HomeVM SelectedView
        {
            get { return selectedView; }
            // The new value's Mode is read at once, so a null selection is not expected here.
            set
            {
                selectedView = value;
                UpdateView(selectedView.Mode);
                OnPropertyChanged("SelectedView");
            }
        }

        void UpdateView(HomeMode mode)
        {
            foreach (var m in childViewModels)
            {
                m.Visible = m.Mode == mode;
            }
        }

    }

    /// <summary>
    /// Tab item that passes Title, Mode and the enabled flag through to its child. Its Title and
    /// Mode raise no change notifications.
    /// </summary>
    public class HomeVM : ViewModel
    {
        private readonly IHomeViewModel source;

        public HomeVM(IHomeViewModel source)
        {
            this.source = source;
        }

        public string Title
        {
            get { return source.Title; }
        }

        public HomeMode Mode
        {
            get { return source.Mode; }
        }

        public bool IsEnabled
        {
            get { return source.Enable; }
            set {
                source.Enable = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
