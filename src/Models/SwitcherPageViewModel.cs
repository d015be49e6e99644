/*
 * Holds a sequence of activity pages and the one currently shown, moving CurrentPage back to the
 * first page whenever the sequence is replaced.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalviTec.Models
{
    public class SwitcherPageViewModel : BaseViewModel
    {
        public SwitcherPageViewModel(List<EmployeeActivityViewModel> inputList)
        {
            this.Pages = inputList;
            // The Pages setter has already chosen the same first page, or null for an empty list.
            this.CurrentPage = this.Pages.FirstOrDefault();
        }

        private IEnumerable<EmployeeActivityViewModel> _pages;
        public IEnumerable<EmployeeActivityViewModel> Pages
        {
            get { return this._pages; }
            set
            {
                // Replacing the pages resets CurrentPage to the first entry, or null when the new
                // sequence is empty, so any earlier choice is dropped.
                SetObservableProperty(ref this._pages, value, "Pages");
                this.CurrentPage = this.Pages.FirstOrDefault();
            }
        }

        private EmployeeActivityViewModel _currentPage;
        public EmployeeActivityViewModel CurrentPage
        {
            get { return this._currentPage; }
            set { SetObservableProperty(ref this._currentPage, value, "CurrentPage"); }
        }
    }
}
