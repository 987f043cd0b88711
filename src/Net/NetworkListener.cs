using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Velletra.Base.Core;
using Velletra.Base.Math;
using static Velletra.Base.Core.DebugOutput;

namespace Velletra.Base.Net
{
	/// <summary>
	/// Static hub that selects over all registered sockets and calls DataAvailable on those ready
	/// to read.
	/// </summary>
	public class NetworkListener
	{
		public delegate void ExceptionForwardingDelegate(Exception e, string message);

		public static event ExceptionForwardingDelegate ExceptionOccured;

		public static void OnExceptionOccured(Exception e, string message)
		{
			ExceptionOccured?.Invoke(e, message);
		}

		public static Thread NetworkThread { get; private set; }

		public static bool SupportsThreadInterrupts { get; set; } = true;

		/// <summary>
		/// Touched only under its own lock; additions and removals go through the pending lists so
		/// callers never change it mid-iteration.
		/// </summary>
		static List<ISocket> sockets = new List<ISocket>();
		static List<Socket> errorCheckSocketsAlwaysEmpty = new List<Socket>();

		static List<ISocket> toremovesockets = new List<ISocket>();
		static List<ISocket> toaddsockets = new List<ISocket>();
		static CountedBool networkThreadInitted = new CountedBool();

		public static void UpdateListening()
		{
			DoSocketSelect(false);
		}

		public static void StartListenerThread()
		{
			// Starts the thread only on the first Set.
			if (networkThreadInitted.Set())
			{
				NetworkThread = new Thread(new ThreadStart(NetworkListenerThreadFunction));
				NetworkThread.CurrentCulture = CultureInfo.InvariantCulture;
				NetworkThread.Name = "Network Listening Thread";
				NetworkThread.IsBackground = true;
				NetworkThread.Start();
			}
		}

		public static void ConsumeCurrentThreadForNetworkListening()
		{
			// The loop runs while NetworkThread is set, so the calling thread takes that place
			// until StopListenerThread clears it.
			NetworkThread = Thread.CurrentThread;
			NetworkListenerThreadFunction();
			// Takes up StopListenerThread's Interrupt, which would otherwise hit the caller's next wait.
			try { Thread.Sleep(0); } catch (ThreadInterruptedException) { }
		}

		public static void StopListenerThread()
		{
			if (networkThreadInitted.Unset())
			{
				if (NetworkThread == null)
				{
					Out("net", "Network listener thread doesn't exist. Cannot stop thread.");
					return;
				}
				// Clearing NetworkThread ends the loop after the current pass, even if another
				// thread is started at once; Interrupt wakes a thread sleeping in the empty-set wait.
				Thread thread = NetworkThread;
				NetworkThread = null;
				thread.Interrupt();
			}
		}

		private static void NetworkListenerThreadFunction()
		{
			// The loop ends on the next pass once NetworkThread is no longer this thread: cleared
			// by StopListenerThread, or replaced by a thread started after that.
			Thread self = Thread.CurrentThread;
			while (NetworkThread == self)
			{
				try
				{
					DoSocketSelect(true);
				}
				catch (ThreadAbortException)
				{
					break;
				}
				catch (ThreadInterruptedException) { break; }
				catch (ApplicationException e)
				{
					OnExceptionOccured(e, e.ToString());
					Error("ApplicationException in network thread (will end): " + e.GetType().ToString() + "\n" + e.Message);
					break;
				}
				catch (Exception e)
				{
					OnExceptionOccured(e, e.ToString());
					Error("Generic Exception IN NETWORK THREAD: " + e.GetType().ToString() + "\n" + e.StackTrace);
				}
			}
		}

		private static void DoSocketSelect(bool blocking)
		{
			//Process all removal, addition calls before processing network sockets!
			lock (sockets)
			{
				lock (toremovesockets)
				{
					//No more removals today!
					foreach (ISocket s in toremovesockets)
					{
						sockets.Remove(s);
					}

					toremovesockets.Clear();
				}

				lock (toaddsockets)
				{
					//Get to work!
					foreach (ISocket s in toaddsockets)
					{
						sockets.Add(s);
					}

					toaddsockets.Clear();
				}
			}

			// Each pass selects over a list of its own.
			List<Socket> readsockets = new List<Socket>();
			lock (sockets)
			{
				//Construct sets
				foreach (ISocket s in sockets)
				{
					// Sockets whose Socket is null, such as disposed ones, are left out of the
					// select set.
					if (s.Socket != null)
					{
						readsockets.Add(s.Socket);
					}
				}
			}

			// Select cannot take an empty list, so the thread sleeps instead;
			// InsertSocketForListening interrupts this sleep.
			if (readsockets.Count == 0)
			{ //Nothing to block for

				try
				{
					Thread.Sleep(1000); //One second
				}
				catch (ThreadInterruptedException) { Out("net", "Listen thread awoken."); }
			}
			else
			{
				//There are active sockets to listen to
				//This is the BLOCKING select call that is the reason for all this drama~
				Socket.Select(readsockets, null, null, blocking ? 1000000 : 1); //One second if blocking, one microsecond otherwise

				//No writes, or errors capable during a regular data recieve operation

				lock (sockets)
				{
					foreach (Socket s in readsockets)
					{
						//Find the associated ISocket*, invoke
						foreach (ISocket l in sockets)
						{
							if (l.Socket == s)
							{ //The socket we found is in ready list
								try
								{
									l.DataAvailable();
									// Only the first ISocket sharing this Socket is notified.
									break;
								}
								catch (TargetInvocationException e)
								{
									// Unwraps reflection-invoked handler failures so the real
									// exception reaches the catch blocks.
									throw e.InnerException;
								}
								// Allow error to be thrown down the thread chain if the thread was interrupted
								catch (ThreadAbortException) { throw; }
								catch (ThreadInterruptedException) { throw; }
								catch (ApplicationException e)
								{
									OnExceptionOccured(e, e.ToString());
									Error("ApplicationException in network thread: " + e.GetType().ToString() + "\n" + e.Message);
									break;
								}
								catch (Exception e)
								{
									OnExceptionOccured(e, e.ToString());
									Error("Generic Exception in network thread: " + e.GetType().ToString() + "\n" + e.StackTrace);
									break;
								}
							}
						}
					}
				}
			}
		}

		public static void InsertSocketForListening(ISocket isocket)
		{
			if (NetworkThread == null)
			{
				Warning("Socket inserted for listening, but network thread was not started.");
			}

			lock (toaddsockets)
			{
				toaddsockets.Add(isocket);
			}

			// Only a sleeping or blocked thread is interrupted so the new socket joins the next
			// select promptly.
			if (SupportsThreadInterrupts && NetworkThread != null && NetworkThread.ThreadState == ThreadState.WaitSleepJoin)
			{
				Out("net", "New socket added to listener. Awakening thread.");
				NetworkThread.Interrupt();
			}
		}

		public static void RemoveSocketFromListening(ISocket socket)
		{
			// Removal is deferred to the next DoSocketSelect pass, so the socket may still be
			// selected once more.
			lock (toremovesockets)
			{
				toremovesockets.Add(socket);
			}
		}
	}
}
