/*
 * Adds DistinctByLambda, a lazy filter that keeps the first element for each key chosen by a
 * selector and drops later elements with the same key, in the original order.
 */
using System;
using System.Collections.Generic;

namespace mdaTool.actionbar
{
    /// <summary>拡張メソッドを作成したクラス</summary>
    public static class EnumerableExtender
    {
        /// <summary>ラムダ式で重複を判定する</summary>
        /// <typeparam name="TSource">重複を判定する要素の型</typeparam>
        /// <typeparam name="TKey">ラムダ式の戻り値の型</typeparam>
        /// <param name="source">型パラメータと同じ型の値を要素に持つシーケンス</param>
        /// <param name="keySelector">キーを返すラムダ式</param>
        /// <returns>シーケンスの重複を省いたEnumerableクラスオブジェクト</returns>
        public static IEnumerable<TSource> DistinctByLambda<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Because the method is an iterator, this check runs when enumeration starts, not at
            // the call.
            if (source == null || keySelector == null)
            {
                throw new Exception("source or keySelector is null");
            }
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen; keys a, b, a yield the first
                // and second elements only.
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
