/*
 * Adds an Append that lazily yields the sequence, then any extra items passed as arguments,
 * through Concat.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace UxCore.DotNet.System.Linq 
{
	public static class Enumerable
	{
		public static IEnumerable<TSource> Append<TSource>( 
			this IEnumerable<TSource> first, params TSource[] rest)
		{
			return global::System.Linq.Enumerable.Concat( first, rest );
		}
	}
}
