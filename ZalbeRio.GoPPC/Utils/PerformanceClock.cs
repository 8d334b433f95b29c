using System;
using System.Runtime.InteropServices;

namespace ZalbeRio.GoPPC.Utils
{
	public class PerformanceClock
	{
		private static long m_frequency;
		private long m_start;

		/* static to get the counter ticks per millisecond on the processor */
		static PerformanceClock()
		{
			if(QueryPerformanceFrequency(ref m_frequency) == 0)
				throw new ApplicationException();
			// Now ticks per millisecond, e.g. 3,579,545 Hz gives 3579.
			m_frequency /= 1000;
		}

		[DllImport("coredll.dll")]
		static extern int QueryPerformanceCounter(ref long perfCounter);

		[DllImport("coredll.dll")]
		static extern int QueryPerformanceFrequency(ref long frequency);

		/* start the timer by reading the initial count */
		public void Start()
		{
			if(QueryPerformanceCounter(ref m_start) == 0)
				throw new ApplicationException();
		}

		/*
		* stop the timer by reading the ending count, and subtracting the initial count, and dividing by
		* frequency, resulting in elapsed TIME, handled as a long.  After you stop the timer you have to call
		* the start method again to reset the counter
		*/
		public long Stop()
		{
			long end = 0;
			if(QueryPerformanceCounter(ref end) == 0)
				throw new ApplicationException();
			// Integer division, so whole milliseconds: 7,200 ticks at 3579 per ms gives 2. Start
			// must be called first to set m_start.
			return((end - m_start) / m_frequency);
		}

	}
}
