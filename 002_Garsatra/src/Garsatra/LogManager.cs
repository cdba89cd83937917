/*
 * Forwards exceptions to Sentry through SentrySdk.CaptureException.
 */
using System;
using Sentry;

namespace Garsatra
{
	public static class LogManager
	{
		public static void SendError(Exception e)
		{
			SentrySdk.CaptureException(e);
		}
	}
}
