/*
 * Forwards caught exceptions to Sentry through a single static call.
 */
using System;
using Sentry;

namespace Updater.Helpers
{
    public static class LogManager
    {
        public static void SendError(Exception e)
        {
            SentrySdk.CaptureException(e);
        }
    }
}
