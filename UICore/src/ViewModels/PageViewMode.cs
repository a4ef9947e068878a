/*
 * Holds paging state for a list view: a total item count, a page size fixed at 10 and the current
 * page index. The total count and the page index raise change notification through SetProperty,
 * while the page size has no setter.
 */
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// 分页结果
    /// </summary>
    public class PageViewMode : BaseViewModel
    {
        private long totalCount;
        private int currentPageIndex;

        /// <summary>
        /// 总数
        /// </summary>
        public long TotalCount
        {
            get { return this.totalCount; }
            set { this.SetProperty(ref this.totalCount, value); }
        }

        /// <summary>
        /// 每页数量
        /// </summary>
        public int PageSize { get { return 10; } }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int CurrentPageIndex
        {
            get { return this.currentPageIndex; }
            set { this.SetProperty(ref this.currentPageIndex, value); }
        }
    }
}
