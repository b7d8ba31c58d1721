/*
 * Info page of the home view. It exposes a localized title, Visible and Enable flags with
 * notifications, and editable Author and Comment values copied from a bound IProjectCommentView;
 * Apply writes the edited values back through Update.
 */
namespace IxmeDex.ViewModels
{
    using System;

    using Culture;

    public class HomeInfoViewModel : ViewModel, IHomeViewModel
    {
        private bool isVisible;
        public bool isEnable;

        public string Title => Strings.ProjectInfoTitleWindow;

        public HomeMode Mode => HomeMode.Info;

        public bool Visible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged(nameof(Visible));
            }
        }

		public bool Enable
		{
			get { return isEnable; }
			set
			{
				isEnable = value;
				OnPropertyChanged(nameof(Enable));
			}
		}

        private IProjectCommentView projectCommentView;
        /// <summary>
        /// Takes a snapshot of Author and Comment; later changes in the comment view appear only
        /// when this is called again. The notifications are raised here because the auto-properties
        /// raise none.
        /// </summary>
        public void BindProjectCommentView(IProjectCommentView projectCommentView)
        {
            this.projectCommentView = projectCommentView ?? throw new ArgumentNullException(nameof(projectCommentView));
            Author = projectCommentView.Author;
            Comment = projectCommentView.Comment;
            OnPropertyChanged(nameof(Author));
            OnPropertyChanged(nameof(Comment));
        }

        public string Author { get; set; }

        public string Comment { get; set; }

        private RelayCommand applyCommand;
        public RelayCommand ApplyCommand
            => applyCommand ??
               (applyCommand = new RelayCommand((p) =>
                                               {
                                                   // Until BindProjectCommentView has run, the command
                                                   // does nothing.
                                                   if (projectCommentView != null)
                                                       projectCommentView.Update(Author, Comment);
                                               }));
    }
}
