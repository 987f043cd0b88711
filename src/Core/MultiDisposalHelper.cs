/*
 * Combines several IDisposable objects into one, so a single Dispose, for example at the end of a
 * using block, disposes all of them in the order they were added. AlsoDispose chains onto any
 * disposable and grows an existing MultiDisposalHelper in place instead of nesting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Collections;

namespace Velletra.Base.Core
{
	public class MultiDisposalHelper : IDisposable
	{
		IDisposable[] disposables;

		public MultiDisposalHelper()
		{
			disposables = new IDisposable[0];
		}

		public MultiDisposalHelper( params IDisposable[] multi )
		{
			// Copies the argument array, so later changes to the caller's array do not affect what
			// gets disposed.
			disposables = multi.ToArray();
		}

		public MultiDisposalHelper Also ( IDisposable disp )
		{
			var casted = disp as MultiDisposalHelper;

			// Another helper's entries are copied in flat rather than nested. That helper also
			// keeps its own array.
			if ( casted != null )
				disposables = disposables.Concat( casted.disposables ).ToArray( );
			else
				disposables = disposables.And(disp).ToArray( );

			return this;
		}

		public MultiDisposalHelper Also ( IEnumerable<IDisposable> disp )
		{
			disposables = disposables.Concat( disp ).ToArray( );
			return this;
		}

		public void Dispose ( )
		{
			if ( disposables == null )
				return;

			// Null entries are skipped. Clearing the array afterwards makes a second Dispose do
			// nothing.
			foreach ( var disposalTarg in disposables )
				disposalTarg?.Dispose(  );

			disposables = null;
		}
	}

	public static class DisposablesExtensions
	{
		public static MultiDisposalHelper AlsoDispose ( this IDisposable dps, IDisposable also )
		{
			// A null receiver yields a helper holding only the new item. An existing helper is
			// extended and returned itself, not copied.
			if ( dps == null )
				return new MultiDisposalHelper( also );

			var multi = dps as MultiDisposalHelper;
			if ( multi != null )
				return multi.Also( also );

			return new MultiDisposalHelper( dps, also );
		}

		public static MultiDisposalHelper AlsoDispose ( this IDisposable dps, IEnumerable<IDisposable> alsoThese )
		{
			if ( dps == null )
				return new MultiDisposalHelper( alsoThese.ToArray( ) );

			var multi = dps as MultiDisposalHelper;
			if ( multi != null )
				return multi.Also( alsoThese );

			return new MultiDisposalHelper( dps.And( alsoThese ).ToArray( ) );
		}
	}
}
