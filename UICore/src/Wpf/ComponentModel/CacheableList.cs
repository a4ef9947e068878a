/*
 * Keeps every added item in a private cache, deduplicated by the supplied comparer, while the list
 * items the binding shows are only the cached items that pass the current filter. Adds and inserts
 * go through the overridden InsertItem, which fills the cache and shows the item only if it passes
 * the filter. RePresent swaps the filter and rebuilds the visible items from the cache. Count is
 * the visible number and TotalCount the cached number. For example, with 5 cached items and a
 * filter matching 2, Count is 2 and TotalCount is 5.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Utils;

namespace UICore.Wpf.ComponentModel
{
    /// <summary>
    /// 可缓存的集合类型
    /// </summary>
    public class CacheableList<T> : BindingList<T>, INotifyPropertyChanged
    {
        /// <summary>
        /// 缓存的条件
        /// </summary>
        private Func<T, bool> predicate;
        /// <summary>
        /// 等值比较器
        /// </summary>
        private IEqualityComparer<T> comparer;

        /// <summary>
        /// 缓存的数据
        /// </summary>
        private IList<T> cache = new List<T>();

        /// <summary>
        /// 带有缓存功能的集合
        /// </summary>
        /// <param name="comparer">等值比较器</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CacheableList(IEqualityComparer<T> comparer)
        {
            // Every duplicate check in InsertItem and the initial Distinct rely on this comparer,
            // so it must not be null.
            this.comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        /// <summary>
        /// 带有缓存功能的集合
        /// </summary>
        /// <param name="list">初始化数据集合</param>
        /// <param name="comparer">等值比较器</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CacheableList(IList<T> list, IEqualityComparer<T> comparer) : this(comparer)
        {
            //添加数据
            this.Items.Clear();
            // Add on the base class still dispatches to the overridden InsertItem, so each item is
            // checked for duplicates and cached as it is added.
            foreach (var item in list)
            {
                // No filter is set yet, so every item that is not a duplicate also becomes
                // visible.
                base.Add(item);
            }

            //缓存集合
            this.cache = list.Distinct(comparer).ToList();
        }

        /// <summary>
        /// 属性值改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 获取缓存的数据量(Count属性仅为当前表示中数据)
        /// </summary>
        public int TotalCount => cache.Count;

        /// <summary>
        /// 清除集合数据和缓存
        /// </summary>
        public new void Clear()
        {
            //清除集合数据
            ClearItems();
            //清除缓存
            cache.Clear();
            //通知数量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            //通知总量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TotalCount"));
        }

        /// <summary>
        /// 表示当前集合
        /// </summary>
        /// <param name="predicate">需要表示数据的条件</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RePresent(Func<T, bool> predicate)
        {
            //获取条件表达式
            this.predicate = predicate;

            //清空显示数据
            ClearItems();

            //添加符合条件的数据
            foreach (var item in cache.Where(this.predicate))
            {
                // Calls the base insert directly, because the override would find each item
                // already cached and return without showing it.
                base.InsertItem(Items.Count, item);
            }

            //通知数量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            //通知总量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TotalCount"));
        }

        /// <summary>
        /// 获取缓存的数据集
        /// </summary>
        public IList<T> GetCacheList()
        {
            // Returns a copy, so changing the returned list leaves the cache alone.
            return cache.ToList();
        }

        /// <summary>
        /// 批量删除满足条件的数据
        /// </summary>
        /// <param name="predicate"></param>
        internal void RemoveRange(Func<T, bool> predicate)
        {
            // ToArray takes a snapshot of the matches first, so the cache is not changed while it
            // is being enumerated.
            cache.Where(predicate).ToArray().ForEach(i => { cache.Remove(i); }).Count();
            // Rebuilds the visible items with the current filter, so removed items also leave the
            // view and both count notifications fire.
            RePresent(GetPredicate());
        }

        /// <summary>
        /// 集合中插入元素
        /// </summary>
        /// <param name="index">集合索引</param>
        /// <param name="item">要插入的元素，</param>
        protected override void InsertItem(int index, T item)
        {
            //判断集合中是否包含元素
            if (cache.Contains(item, comparer))
            {
                // A duplicate under the comparer is ignored without notice: it is neither cached
                // nor shown.
                return;
            }

            //添加集合到缓存
            cache.Add(item);

            //判断是否满足当前缓存表示条件
            if (GetPredicate().Invoke(item))
            {
                // The index is a position in the visible list, not in the cache.
                base.InsertItem(index, item);
                //通知数量属性发生改变
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            }

            //通知总量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TotalCount"));
        }

        /// <summary>
        /// 删除集合中指定索引的元素
        /// </summary>
        /// <param name="index">集合中的索引</param>
        protected override void RemoveItem(int index)
        {
            //从缓存中移除数据
            cache.Remove(Items[index]);

            // The item has already been taken out of the cache, so it leaves both the view and
            // TotalCount.
            base.RemoveItem(index);
            //通知数量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            //通知总量属性发生改变
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TotalCount"));
        }

        /// <summary>
        /// 获取当前缓存表示的条件
        /// </summary>
        private Func<T, bool> GetPredicate()
        {
            // Before RePresent is first called the filter is null, and this fallback makes every
            // cached item visible.
            return predicate ?? (e => true);
        }
    }
}
