/*
 * Walks an IList forwards and backwards with a cursor and can remove the element it last returned.
 * Removal adjusts the cursor so iteration continues in place.
 */
using System;
using System.Collections.Generic;

namespace System.util
{
    /// <summary>
    /// 枚举标识供程序员处理数据列表。
    /// </summary>
    public class ListIterator<T>
    {
        private IList<T> col;
        private int cursor = 0;
        /// <summary>
        /// Index of the element most recently returned by Next or Previous, or -1 when nothing is
        /// removable. Remove depends on this value.
        /// </summary>
        private int lastRet = -1;

        /// <summary>
        /// 以列表对象初始化一个枚举
        /// </summary>
        /// <param name="col">列表</param>
        public ListIterator(IList<T> col)
        {
            // The list is kept by reference and not checked. A null list makes every later call
            // throw.
            this.col = col;
        }

        /// <summary>
        /// 判断是否还有下一迭代位置
        /// </summary>
        /// <returns>存在返回true否则返回false</returns>
        public virtual bool HasNext()
        {
            // Compares for equality with the list's current Count. Changes made to the list other
            // than through Remove are not tracked.
            return !(cursor == col.Count);
        }

        /// <summary>
        /// 向下获取元素对象
        /// </summary>
        /// <returns>返回当前标识到的对象</returns>
        public virtual T Next()
        {
            // Past the end, the list's indexer throws before any state changes, so call HasNext
            // first.
            T next = col[cursor];
            lastRet = cursor++;
            return next;
        }

        /// <summary>
        /// 向上获取元素对象
        /// </summary>
        /// <returns>返回当前标识到的对象</returns>
        public virtual T Previous()
        {
            // At cursor 0 the index is -1, and the indexer throws before cursor or lastRet change.
            int i = cursor - 1;
            T previous = col[i];
            // After Previous, lastRet equals cursor, so a following Remove leaves cursor where it
            // is.
            lastRet = cursor = i;
            return previous;
        }

        /// <summary>
        /// 从对象源中移除当前获取到的对象
        /// </summary>
        public virtual void Remove()
        {
            if (lastRet == -1)
            {
                throw new InvalidOperationException();
            }
            col.RemoveAt(lastRet);
            // Example over a, b, c: two Next calls leave cursor at 2 and lastRet at 1. Remove then
            // deletes b and drops cursor to 1, so the next Next returns c.
            if (lastRet < cursor)
                cursor--;
            lastRet = -1;
        }
    }
}
