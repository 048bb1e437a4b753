/*
 * Fills the IProtocol shape without any transfer: Initialise reports failure with false, Execute
 * completes the signal at once, and the rate properties are plain storage.
 */
using Eltalor.Threading;
using Eltalor.IO;
using Eltalor.Boot.Providers;

namespace Eltalor.Boot.Protocols
{
    public class SDRProtocol : IProtocol
    {
        public bool Initialise(Loader loader, IProvider src, IIOStream device)
        {
            return false;
        }

        public void Execute(MonitoredWorker.Signal signal)
        {
            signal.Complete();
        }

        public int[] ConnectionRates
        {
            get;
            set;
        }

        public int LoadRateAuto
        {
            get;
            set;
        }

        public int LoadRateFast
        {
            get;
            set;
        }
    }
}
