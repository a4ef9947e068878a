/*
 * Equality comparer that treats two objects as equal when the keys taken from them by a selector
 * function are equal. Keys are compared with the default comparer for the key type. For example,
 * with x => x.Id, two objects that both have Id 3 are equal.
 */
using System;
using System.Collections.Generic;

namespace UICore.Wpf.ComponentModel
{
    /// <summary>
    /// 根据提供的指定属性简单实现的比较器
    /// </summary>
    public class SimpleKeyIEqualityComparer<T, TKey> : IEqualityComparer<T>
    {
        /// <summary>
        /// 属性值
        /// </summary>
        private readonly Func<T, TKey> keySelector;

        /// <summary>
        /// 简单实现的相等比较器
        /// </summary>
        /// <param name="keySelector">属性值</param>
        public SimpleKeyIEqualityComparer(Func<T, TKey> keySelector)
        {
            // Both Equals and GetHashCode call the selector, so it is required up front.
            this.keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
        }

        /// <summary>
        /// 比较属性是否相等
        /// </summary>
        public bool Equals(T x, T y)
        {
            //获取属性值比较
            return EqualityComparer<TKey>.Default.Equals(keySelector(x), keySelector(y));
        }

        /// <summary>
        /// 获取哈希值
        /// </summary>
        public int GetHashCode(T obj)
        {
            // A null key hashes to 0, which stays consistent with Equals, since the default
            // comparer treats two null keys as equal.
            return keySelector(obj)?.GetHashCode() ?? 0;
        }
    }
}
