/*
 * Times intervals with the Windows high-resolution performance counter: Start stores the counter,
 * and Finish divides the tick difference by the counter frequency to give seconds. As a struct,
 * each copy keeps its own start value, so Finish must be called on the same instance that Start
 * was called on.
 */
using System.Runtime.InteropServices;

namespace torrirex.utils
{
	/// <summary>
	/// High resolution timer.
	/// </summary>
	public struct PerfCounter
	{
		private long _start;

		[DllImport("Kernel32.dll",EntryPoint="QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounter(ref long performanceCount);

		[DllImport("Kernel32.dll",EntryPoint="QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequency(ref long frequency);

		/// <summary>
		/// Starts timer.
		/// </summary>
		public void Start()
		{
			_start = 0;
			QueryPerformanceCounter(ref _start);
		}

		/// <summary>
		/// Finish time in seconds.
		/// </summary>
		public float Finish()
		{
			long finish = 0;
			QueryPerformanceCounter(ref finish);

			long freq = 0;
			QueryPerformanceFrequency(ref freq);

			return (finish - _start) / (float)freq;
		}
	}

}
