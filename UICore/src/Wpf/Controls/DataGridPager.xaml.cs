/*
 * Paging control for a DataGrid that draws a strip of page buttons and leaves the loading of data
 * to whoever handles LoadPage. The Prev and Next buttons, the page buttons and the Enter key in
 * the page box all lead to LoadPageCore with raiseEvent true. LoadPageCore clamps the page into
 * range, rebuilds the buttons, raises LoadPage and finally stores CurrentPageIndex. When
 * TotalCount changes, or when the control loads, the buttons are rebuilt for the current page
 * without raising LoadPage. The page count is the ceiling of TotalCount divided by PageSize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Utils;

namespace UICore.Wpf.Controls
{
    /// <summary>
    /// 为<see cref="DataGrid"/>提供分页的用户控件
    /// </summary>
    public partial class DataGridPager
    {
        /// <summary>
        /// 表格数据源<see cref="DataGrid"/>
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public DataGrid DataGrid
        {
            get => (DataGrid)GetValue(DataGridProperty);
            set => SetValue(DataGridProperty, value);
        }


        /// <summary>
        /// 数据总数
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public long TotalCount
        {
            // Setting this calls OnTotalCountChanged, which rebuilds the buttons and may clamp
            // CurrentPageIndex but raises no LoadPage.
            get => (long)GetValue(TotalCountProperty);
            set => SetValue(TotalCountProperty, value);
        }

        /// <summary>
        /// 每页数量
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public int PageSize
        {
            // Defaults to 10 and is the divisor in GetPagesCount.
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        /// <summary>
        /// 当前页码
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public int CurrentPageIndex
        {
            // Page numbers start at 1, which is also the default.
            get => (int)GetValue(CurrentPageIndexProperty);
            set => SetValue(CurrentPageIndexProperty, value);
        }

        /// <summary>
        /// 加载指定页数据事件
        /// </summary>
        public event LoadPageEventArgsHandler LoadPage
        {
            // The event is registered as Direct, so only handlers attached to this control receive
            // it.
            add => AddHandler(LoadPageEvent, value);
            remove => RemoveHandler(LoadPageEvent, value);
        }

        /// <summary>
        /// <see cref="DataGridPager.DataGrid"/>属性的依赖项属性
        /// </summary>
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.RegisterAttached(nameof(DataGrid), typeof(DataGrid), typeof(DataGridPager), new UIPropertyMetadata(null));

        /// <summary>
        /// <see cref="DataGridPager.TotalCount"/>属性的依赖项属性
        /// </summary>
        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.RegisterAttached(nameof(TotalCount), typeof(long), typeof(DataGridPager), new UIPropertyMetadata(0L, OnTotalCountChanged));

        /// <summary>
        /// <see cref="DataGridPager.PageSize"/>属性的依赖项属性
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.RegisterAttached(nameof(PageSize), typeof(int), typeof(DataGridPager), new UIPropertyMetadata(10));

        /// <summary>
        /// <see cref="DataGridPager.CurrentPageIndex"/>属性的依赖项属性
        /// </summary>
        public static readonly DependencyProperty CurrentPageIndexProperty = DependencyProperty.RegisterAttached(nameof(CurrentPageIndex), typeof(int), typeof(DataGridPager), new UIPropertyMetadata(1));

        /// <summary>
        /// <see cref="DataGridPager.LoadPage"/>事件
        /// </summary>
        public static readonly RoutedEvent LoadPageEvent = EventManager.RegisterRoutedEvent(nameof(LoadPage), RoutingStrategy.Direct, typeof(LoadPageEventArgsHandler), typeof(DataGridPager));

        /// <summary>
        /// 为<see cref="TotalCount"/>属性状态改变处理同步内容
        /// </summary>
        private static void OnTotalCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridPager)d).LoadPageCore(false);
        }

        /// <summary>
        /// <see cref="DataGridPager"/>的构造函数
        /// </summary>
        public DataGridPager()
        {
            // Builds the tree defined in the XAML, including the tbPage and panelPages elements
            // used below.
            InitializeComponent();
        }

        /// <summary>
        /// 当控件加载后初始相关内容
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Page buttons are rebuilt from the current TotalCount without raising LoadPage.
            LoadPageCore(false);
            tbPage.Clear();
        }

        /// <summary>
        /// 加载上一页数据
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1 instead of going to page 0.
            LoadPageCore(true, Math.Max(CurrentPageIndex - 1, 1));
        }

        /// <summary>
        /// 加载下一页数据
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            var pageCount = GetPagesCount();
            // When TotalCount is 0 the page count is 0, so this gives 0, and LoadPageCore then
            // clamps it back to page 1.
            LoadPageCore(true, Math.Min(CurrentPageIndex + 1, pageCount));
        }

        /// <summary>
        /// 按下回车加载指定页码数据
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched and are left unhandled.
            if (e.Key == Key.Return)
            {
                try
                {
                    // Text that is not a number is ignored, but the finally block still clears the
                    // box.
                    if (!int.TryParse(tbPage.Text, out var inputPageIndex))
                    {
                        return;
                    }

                    // A page outside 1 to the page count is rejected here, so the text box never
                    // relies on the clamping in LoadPageCore.
                    if (inputPageIndex > GetPagesCount() || inputPageIndex < 1)
                    {
                        return;
                    }

                    LoadPageCore(true, inputPageIndex);
                }
                finally
                {
                    tbPage.Clear();
                    // Marks Enter as handled so that it does not route any further.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 加载指定页数据
        /// </summary>
        private void btnPage_Click(object sender, RoutedEventArgs e)
        {
            // Only numbered buttons have a Tag and a Click handler, so the Tag here is always an
            // int page number.
            var pageIndex = (int)((Button)sender).Tag;
            LoadPageCore(true, pageIndex);
        }

        /// <summary>
        /// 加载指定的分页数据
        /// </summary>
        private void LoadPageCore(bool raiseEvent, int? index = null)
        {
            //获取需要加载的页码
            var pageIndex = index ?? CurrentPageIndex;

            //获取最大页数
            var pageCount = Math.Max(GetPagesCount(), 1);
            // Clamps the page into range. On page 5 with TotalCount cut to 25 and PageSize 10, the
            // page count is 3, so the page becomes 3.
            pageIndex = Math.Min(Math.Max(pageIndex, 1), pageCount);

            // The whole button strip is rebuilt on every call.
            panelPages.Children.Clear();
            // Each page number maps to itself to show a button, to 0 for an ellipsis, or to -1 to
            // hide it, and the first and last pages always show. Near the start (page up to 6)
            // pages 1 to 6 show, with an ellipsis at 7. Near the end the last six pages show, with
            // an ellipsis just before them. Otherwise pages p-2 to p+1 show, with ellipses at p-3
            // and p+2. With 20 pages and page 10 this gives 1, …, 8, 9, 10, 11, …, 20.
            foreach (var build in Enumerable.Range(1, pageCount)
                .Select(i => i == pageCount || 1 == i ? i : pageIndex <= 6 ? i <= 6 ? i : i == 7 ? 0 : -1 : pageIndex >= pageCount - 6 + 1
                    ? i >= pageCount - 6 + 1 ? i : i == pageCount - 7 + 1 ? 0 : -1 : i == pageIndex - 3 || i == pageIndex + 2
                        ? 0
                        : i >= pageIndex - 2 && i <= pageIndex + 1
                            ? i
                            : -1)
                .Where(i => i >= 0)
                .Select(i =>
                {
                    var button = new Button();
                    // Ellipsis buttons get no Tag, tooltip or Click handler, so clicking them does
                    // nothing.
                    if (i == 0)
                    {
                        button.Content = new TextBlock { Text = "..." };
                        button.SetResourceReference(StyleProperty, "UICore.PagerButton");
                    }
                    else
                    {
                        button.Content = new TextBlock { Text = i.ToString() };
                        button.ToolTip = i;
                        button.Tag = i;
                        if (pageIndex == i)
                        {
                            // The styles are resource references looked up by key, so they come
                            // from whichever resources are in scope for the control.
                            button.SetResourceReference(StyleProperty, "UICore.PagerCurrentPageButton");
                        }
                        else
                        {
                            button.SetResourceReference(StyleProperty, "UICore.PagerButton");
                        }

                        button.Click += btnPage_Click;
                    }

                    return button;
                }))
            {
                panelPages.Children.Add(build);
            }

            //判断是否需要触发事件
            if (raiseEvent)
            {
                //创建加载页码的事件参数
                var args = new LoadPageEventArgs(DataGrid, PageSize, pageIndex);
                // The event is raised before CurrentPageIndex is updated, so handlers must read
                // the new page from the event args and not from the control.
                RaiseEvent(args);
            }

            // Stored even when no event is raised, so a page clamped after a change to TotalCount
            // is kept.
            CurrentPageIndex = pageIndex;
        }

        /// <summary>
        /// 获取需要分页的页数
        /// </summary>
        private int GetPagesCount()
        {
            var count = Math.Max(TotalCount, 0);
            // Ceiling division: 25 items with PageSize 10 give 3 pages, 20 give 2, and 0 give 0.
            return count % PageSize == 0 ? (int)(count / PageSize) : (int)(count / PageSize + 1);
        }
    }

    /// <summary>
    /// 为<see cref="DataGridPager.LoadPage"/>事件提供参数
    /// </summary>
    public class LoadPageEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// <see cref="LoadPageEventArgs"/>的构造函数
        /// </summary>
        /// <param name="dataGrid">需要加载的控件</param>
        /// <param name="pageSize">页码大小</param>
        /// <param name="pageIndex">页数</param>
        public LoadPageEventArgs(DataGrid dataGrid, int pageSize, int pageIndex) : base(DataGridPager.LoadPageEvent)
        {
            // The base constructor ties these args to LoadPageEvent, so they can be passed
            // straight to RaiseEvent.
            DataGrid = dataGrid;
            PageSize = pageSize;
            PageIndex = pageIndex;
        }

        /// <summary>
        /// 需要加载的控件
        /// </summary>
        public DataGrid DataGrid { get; }

        /// <summary>
        /// 加载的页码大小
        /// </summary>
        public int PageSize { get; }

        /// <summary>
        /// 加载的页数
        /// </summary>
        public int PageIndex { get; }

        /// <summary>
        /// 为路由事件提供自定义处理
        /// </summary>
        /// <param name="genericHandler">要调用的处理程序，类型未指定，因此此方法需要进行强制转型</param>
        /// <param name="genericTarget">事件要引发的目标</param>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((LoadPageEventArgsHandler)genericHandler)(genericTarget, this);
        }
    }
}
