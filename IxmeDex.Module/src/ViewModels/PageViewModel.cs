/*
 * Pairs a Drawio Page with its display summary for binding. Setting PageSummary raises a change
 * notification; setting Page raises none.
 */
using Drawio;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// 对应page的ViewModel，用于支持XAML绑定。
    /// 说明：page命名是允许的，命名是一种编译行为
    /// </summary>
    public class PageViewModel : ViewModel
    {
        public Page Page { get; set; }

        private string pageSummary;
        public string PageSummary
        {
            get => pageSummary;
            set
            {
                pageSummary = value;
                OnPropertyChanged(nameof(PageSummary));
            }
        }
    }
}
