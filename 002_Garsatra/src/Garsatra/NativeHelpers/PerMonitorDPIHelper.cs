/*
 * Marks the process per-monitor DPI aware through the shcore.dll SetProcessDpiAwareness call.
 */
using System.Runtime.InteropServices;

namespace NativeHelpers
{
	public static class PerMonitorDPIHelper
	{
		/// <summary>
		/// Value 2 selects per-monitor awareness.
		/// </summary>
		private const int ProcessPerMonitorDpiAware = 2;

		[DllImport("shcore.dll")]
		private static extern int SetProcessDpiAwareness(int value);

		public static void SetPerMonitorDPIAware()
		{
			SetProcessDpiAwareness(ProcessPerMonitorDpiAware);
		}
	}
}
