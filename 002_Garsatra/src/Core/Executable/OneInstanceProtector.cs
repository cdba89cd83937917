/*
 * Allows one instance by creating a named mutex and keeping it open in _mutex; later creators see
 * the name exists until Release disposes it.
 */
using System.Threading;

namespace Core.Executable
{
    public static class OneInstanceProtector
    {
        private const string MutexName = "Garsatra.OneInstance";
        private static Mutex _mutex;

        public static bool IsAllowedToStart()
        {
            // Only whether the name already exists matters; ownership is never taken.
            var mutex = new Mutex(false, MutexName, out var createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            _mutex = mutex;
            return true;
        }

        public static void Release()
        {
            _mutex?.Dispose();
            _mutex = null;
        }
    }
}
