// Stand-in for Steamworks.NET (Steamworks), not the real library: the call results, which answer at once.
using System.Collections.Generic;

namespace Steamworks
{
	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		// Results of the calls made so far, by call handle; each is handed out once.
		internal static Dictionary<ulong, T> results = new Dictionary<ulong, T>();

		protected APIDispatchDelegate _func;

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			CallResult<T> call_result = new CallResult<T>();
			call_result._func = func;
			return call_result;
		}

		/// <summary>
		/// Calls back at once with the call's result, or with an I/O failure for an unknown call.
		/// </summary>
		public void Set(SteamAPICall_t hAPICall)
		{
			T result;
			bool found = results.TryGetValue(hAPICall.m_SteamAPICall, out result);
			results.Remove(hAPICall.m_SteamAPICall);
			if (_func != null)
			{
				_func(result, !found);
			}
		}
	}
}
