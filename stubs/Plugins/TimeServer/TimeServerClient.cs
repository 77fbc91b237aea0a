// Stand-in for the game's time server (an online service that is not rebuilt): it answers at once with this machine's clock.
using System;

namespace TimeServer
{
	/// <summary>
	/// One request for the server's current time (UTC).
	/// </summary>
	public class TimeRequest
	{
		public bool isDone;
		public bool succeeded;
		public DateTime serverTime;
	}

	public static class TimeServerClient
	{
		public static TimeRequest RequestTime()
		{
			TimeRequest request = new TimeRequest();
			request.serverTime = DateTime.UtcNow;
			request.succeeded = true;
			request.isDone = true;
			return request;
		}
	}
}
