/*
 * Runs a chain of protocol and provider pairs in the order they were added, driving each on a
 * MonitoredWorker. Run prepares only the first pair and starts the worker if its protocol
 * initialises; each worker pass then executes the current protocol and either moves to the next
 * pair or retries the same one. The index of the current pair and the retry count are shared
 * between passes, and the retry count resets whenever a pair completes.
 */
using System;
using System.Collections.Generic;

using Eltalor.IO;
using Eltalor.Threading;

using System.Threading;
using System.IO;

namespace Eltalor.Boot
{
	public class Loader
	{
		private const int retries = 3;
		
		private MonitoredWorker mw;
		private int cloader;
		private int retryCount = 0;
		
		public List<LoaderPair> loaders = new List<LoaderPair>();

        public Loader()
        {
            this.Device = null;
			mw = new MonitoredWorker(this.LoaderThread);
            mw.Error += new NoticeEventHandler(mw_Error);
		}

        void mw_Error(object sender, Notice notice)
        {
            this.mw.Complete();
        }

		public void Add(IProtocol protocol, IProvider source, int timer)
		{
			this.loaders.Add(new LoaderPair(protocol, source, timer));
		}

		private void LoaderThread(object state, MonitoredWorker.Signal signal)
		{
			// cloader picks the pair; it starts at zero, so the first pass runs the pair that Run
			// initialised.
			LoaderPair lp = this.loaders[this.cloader];
			lp.Protocol.Execute(signal);
			if (signal.IsCompleted && !signal.IsCancel)
			{
				cloader++;
				retryCount = 0;
				// Once cloader reaches Count no pair is started, which ends the chain.
				if (this.cloader != this.loaders.Count)
				{
					lp = this.loaders[this.cloader];
					startLoad(lp, signal);
				}
			}
			else if(signal.IsCancel && signal.CancelReason != MonitoredWorker.WorkerCancelReasons.Owner)
			{
				// A cancel not made by the owner counts as a failed try; with retries at 3, tries
				// 1 and 2 restart the pair and the third gives up.
				retryCount++;
				if (retryCount < retries)
				{
					signal.QueueMessage("Try " + retryCount + " of " + retries + " failed. Trying again.");
					startLoad(lp, signal);
				}
				else
				{
					signal.QueueMessage("Retries failed.");
				}
			}
		}

		private void startLoad(LoaderPair lp, MonitoredWorker.Signal signal)
		{
			try
			{
				lp.Source.Fill();

				if (lp.Timer > 0)
				{
					signal.QueueMessage("Waiting " + lp.Timer + " ms...");
					Thread.Sleep(lp.Timer);
				}

				// Initialise is skipped only when the cancel came from the owner.
				if(!signal.IsCancel || signal.CancelReason != MonitoredWorker.WorkerCancelReasons.Owner)
					if (lp.Protocol.Initialise(this, lp.Source, this.Device)) 
						signal.Revert();
			}
			catch (Exception e)
			{
				signal.QueueError("Loader:startLoad: " + e.Message);
				signal.Cancel(MonitoredWorker.WorkerCancelReasons.Critical);
			}
		}

		public void Run()
		{
			if (this.Path.Length > 0)
			{
				try
				{
					LoaderPair lp = this.loaders[this.cloader];
					lp.Source.Fill();

					if (lp.Protocol.Initialise(this, lp.Source, this.Device)) 
						this.mw.Run(null);

				}
				catch (Exception e)
				{
					System.Windows.Forms.MessageBox.Show("Loader:startLoad: " + e.Message + "\r\nStack:" + e.StackTrace);
				}
			}
		}

		public MonitoredWorker Worker
		{
			get { return this.mw; }
		}

		public LoaderPair[] Path
		{
			get { return loaders.ToArray(); }
		}
        public IIOStream Device { get; set; }
        public Port thePort { get; set; }
	}

	public class LoaderPair
	{
		public LoaderPair(IProtocol protocol, IProvider source, int timer)
		{
			this.Protocol = protocol;
			this.Source = source;
			this.Timer = timer;
		}

		public IProtocol Protocol { get; private set; }
		public IProvider Source { get; private set; }
		public int Timer { get; private set; }
	}
}
