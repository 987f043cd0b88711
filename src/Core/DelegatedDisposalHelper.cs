/*
 * Wraps an action as an IDisposable. The first Dispose runs the action and clears it, so later
 * calls do nothing, and a null action is allowed.
 */
using System;

namespace Velletra.Base.Core
{
	public class DelegatedDisposalHelper : IDisposable
	{
		Action onDispose;

		public DelegatedDisposalHelper ( Action onDispose )
		{
			this.onDispose = onDispose;
		}

		public void Dispose ( )
		{
			onDispose?.Invoke( );
			onDispose = null;
		}
	}
}
