/*
 * Holds three auto-reset events, all created unsignaled; each Set releases one waiting thread, and
 * the event then resets itself.
 */
using System.Threading;

namespace ZaldeNex
{
	public class NetworkSyncEvents
	{

		public AutoResetEvent invokeProcessProtocolEvent;
		public AutoResetEvent invokeWaitProtocolEvent;
		public AutoResetEvent invokeSyncProtocolEvent;

		public NetworkSyncEvents()
		{
			invokeProcessProtocolEvent	= new AutoResetEvent(false);
			invokeWaitProtocolEvent		= new AutoResetEvent(false);
			invokeSyncProtocolEvent		= new AutoResetEvent(false);
		}
	}
}
