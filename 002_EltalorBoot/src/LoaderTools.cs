/*
 * Each call reads up to ten device bytes into the caller's buffer and, once six or more are held,
 * returns true and clears it if they contain "OK\r\n".
 */
using System;
using System.Collections.Generic;
using Eltalor.Threading;
using Eltalor.IO;

namespace Eltalor.Boot
{
	public static class LoaderTools
	{
		public static bool TestForOk(bool ignoreError, List<byte> buffer, MonitoredWorker.Signal signal, IIOReader device)
		{
			byte[] byteBuffer = new byte[10];
			int rxCount = device.Read(byteBuffer, 0, byteBuffer.Length);

			for (int idx = 0; idx < rxCount; idx++)
				buffer.Add(byteBuffer[idx]);

			if (buffer.Count >= 6)
			{
				string str = buffer.ToAscii();

				if (str.Contains("OK\r\n"))
				{
					buffer.Clear();
					return true;
				}
				else if (!ignoreError)
				{
					// Unless errors are ignored, a non-OK reply completes the signal.
					signal.QueueError("Invalid response from device: " + buffer.ToAsciiAN());
					signal.Complete();
					buffer.Clear();
				}
			}

			return false;
		}
	}
}
