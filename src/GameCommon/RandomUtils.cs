/*
 * Shuffling helpers backed by one static random generator. They offer an in-place Fisher–Yates
 * shuffle for lists and an endless enumerator that reshuffles a copy of a collection before each
 * pass.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameCommon {
	public static class RandomUtils {
		public static void ShuffleList<T>(this IList<T> list) {
			int n = list.Count;  
			while (n > 1) {  
				n--;  
				int k = rng.Next(n + 1);  
				T value = list[k];  
				list[k] = list[n];  
				list[n] = value;  
			}
		}

		/// <summary>
		/// This is an iterator, so the null and empty checks run on the first MoveNext rather than
		/// at the call. The enumerator never ends.
		/// </summary>
		public static IEnumerator ShuffledRoundRobin(ICollection items) {
			if (items == null) {
				throw new System.ArgumentNullException();
			}
			IList<object> itemList = new ArrayList(items).ToArray();
            if (itemList.Count == 0) {
                throw new System.ArgumentException("No items");
            }
			while (true) {
				ShuffleList(itemList);
				foreach (var item in itemList) {
					yield return item;
				}
			}
		}

		private static System.Random rng = new System.Random();
	}
}
