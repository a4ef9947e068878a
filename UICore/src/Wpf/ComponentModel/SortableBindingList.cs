/*
 * BindingList that supports sorting by a property descriptor. ApplySortCore sorts the underlying
 * List<T> in place with a comparison built by GetComparisionDelegate, then raises a Reset change.
 * The sort property, direction and sorted flag are written inside that comparison and read back
 * through the overridden Core properties. RemoveSortCore clears the flag but leaves the items in
 * their sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace UICore.Wpf.ComponentModel
{
    /// <summary>
    /// 可排序的集合类型
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// 初始化<see cref="SortableBindingList"/>的新实例
        /// </summary>
        public SortableBindingList()
        {
        }

        /// <summary>
        /// 初始化<see cref="SortableBindingList"/>的新实例
        /// </summary>
        /// <param name="list">集合</param>
        public SortableBindingList(IList<T> list) : this()
        {
            //重新赋值
            Items.Clear();
            // Items are copied one by one through Add rather than by wrapping the given list, so
            // the list can be cast to List<T> when sorting.
            foreach (var item in list)
            {
                Add(item);
            }
        }

        /// <summary>
        /// 排序
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            (Items as List<T>).Sort(GetComparisionDelegate(prop, direction));
            // A Reset change with index -1 tells bound views to reread the whole list, because
            // every item may have moved.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// 比较
        /// </summary>
        protected virtual Comparison<T> GetComparisionDelegate(PropertyDescriptor propertyDescriptor, ListSortDirection direction)
        {
            // The sort state fields are assigned each time this comparison is called.
            return (t1, t2) =>
            {
                //赋值排序字段
                this.propertyDescriptor = propertyDescriptor;
                //排序规则
                listSortDirection = direction;
                //已排序
                isSorted = true;

                //获取比较完后返回的值
                var desc = direction == ListSortDirection.Ascending ? 1 : -1;
                // The sign flips the result for descending order. Comparing 5 with 3 gives a
                // positive result, which stays positive when ascending and becomes negative when
                // descending.
                int result;
                //如果排序字段为string类型，则以字符串规则进行比较
                if (propertyDescriptor.PropertyType == typeof(string))
                {
                    // String properties are ordered by the rules of the current culture.
                    result = StringComparer.CurrentCulture.Compare(
                        propertyDescriptor.GetValue(t1),
                        propertyDescriptor.GetValue(t2));
                }
                else
                {
                    // Other property values are compared through IComparable, so they must
                    // implement it or Comparer.Default throws.
                    result = Comparer.Default.Compare(
                        propertyDescriptor.GetValue(t1),
                        propertyDescriptor.GetValue(t2));
                }
                // Descending order is produced by negating the result for the ascending order.
                return desc * result;
            };
        }

        /// <summary>
        /// 移除排序
        /// </summary>
        protected override void RemoveSortCore()
        {
            // Only the reported state is reset, and the items keep their current order.
            isSorted = false;
            // Falls back to what the base class reports for an unsorted list.
            propertyDescriptor = base.SortPropertyCore;
            listSortDirection = base.SortDirectionCore;
        }

        /// <summary>
        /// 是否排序
        /// </summary>
        protected override bool IsSortedCore
        {
            // Reports the flag that the sort comparison sets and RemoveSortCore clears.
            get { return isSorted; }
        }

        /// <summary>
        /// 排序方式
        /// </summary>
        protected override ListSortDirection SortDirectionCore
        {
            get { return listSortDirection; }
        }

        /// <summary>
        /// 排序属性
        /// </summary>
        protected override PropertyDescriptor SortPropertyCore
        {
            get { return propertyDescriptor; }
        }

        /// <summary>
        /// 是否支持排序
        /// </summary>
        protected override bool SupportsSortingCore
        {
            // Returning true lets binding consumers such as grids request a sort by property.
            get { return true; }
        }

        bool isSorted;
        ListSortDirection listSortDirection;
        PropertyDescriptor propertyDescriptor;
    }
}
