/*
 * Extension methods that test a HashSet against several values at once. Each one walks the
 * candidates in order and stops at the first that settles the answer, using the set's own
 * comparer.
 */
using System;
using System.Collections.Generic;

namespace Ixmebex.Helpers
{
	public static class HashSetExtensions
	{
		public static bool ContainsAny<T>(this HashSet<T> hashSet, params T[] listOfThingsToContain) 
		{ 
			foreach (var thingToContain in listOfThingsToContain) 
			{ 
				if(hashSet.Contains(thingToContain)) 
				{ 
					return true; 
				} 
			} 
			return false; 
		}
		public static bool ContainsAny<T>(this HashSet<T> hashSet, IEnumerable<T> listOfThingsToContain) 
		{ 
			foreach (var thingToContain in listOfThingsToContain) 
			{ 
				if (hashSet.Contains(thingToContain)) 
				{ 
					return true; 
				} 
			} 
			return false; 
		}

		/// <summary>
		/// An empty argument list returns true, because no candidate can fail the membership check;
		/// ContainsAny returns false for the same input.
		/// </summary>
		public static bool ContainsAll<T>(this HashSet<T> hashSet, params T[] listOfAllThingsToContain) 
		{ 
			foreach (var thingToContain in listOfAllThingsToContain) 
			{ 
				if(!hashSet.Contains(thingToContain)) 
				{ 
					return false; 
				} 
			} 
			return true; 
		}
	}
}
