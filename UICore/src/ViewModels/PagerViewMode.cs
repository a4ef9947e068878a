/*
 * Holds paging state (total item count, page size and current page index) as properties that raise
 * change notification through SetProperty from the base view model.
 */
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.ViewModels
{
    public class PagerViewMode : BaseMainWindowViewModel
    {
        private long totalCount;
        private int currentPageIndex;
        private int pageSize;

        public PagerViewMode(int pageSize = 10)
        {
            this.pageSize = pageSize;

            // TotalCount starts at -1, so it differs from every real count of zero or more until
            // it is first set. PageSize defaults to 10 items per page.
            totalCount = -1;
        }

        public long TotalCount
        {
            get { return totalCount; }
            set { SetProperty(ref totalCount, value); }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { SetProperty(ref pageSize, value); }
        }

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set { SetProperty(ref currentPageIndex, value); }
        }
    }
}
