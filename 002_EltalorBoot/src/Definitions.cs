/*
 * Defines the contracts the boot loader chains together: a protocol that is initialised with a
 * loader, provider and device and then executed on a worker signal, and a provider that fills,
 * exports and switches code sections.
 */
using Eltalor.IO;
using Eltalor.Data;
using Eltalor.Threading;

namespace Eltalor.Boot
{
	public struct CodeSection
	{
		public int Start { get; set; }
		public int End { get; set; }
		public byte[] Data { get; set; }
		public int Offset { get; set; }
	}

	public interface IProtocol
	{
		int[] ConnectionRates { get; set; }
		int LoadRateAuto { get; set; }

		/// <summary>
		/// Loader only starts its worker or reverts the signal when this returns true.
		/// </summary>
		bool Initialise(Loader loader, IProvider src, IIOStream device);
		void Execute(MonitoredWorker.Signal signal);
	}

	public interface IProvider : ISource
	{
		int BaseAddress { get; set; }

		CodeSection[] Sections { get; }
		PType PType { get; }

		bool Fill();
		void Export(System.IO.Stream stream);
		IProvider CopyTo(IProvider provider);
		void SetActiveSection(int idx);
	}

	public enum ProviderBaseType
	{
		Unknown = 0,
		Core = 1,
		Source = 2,
		DSP = 3,
		Wave = 4,
		Pack = 5,
		Bundle = 6
	}

	public enum ProviderType
	{
		Unknown = 0,
		LegacyCore = 1,
		LegacySource = 2,
		LegacyDSP = 3,
		LegacyWave = 4,

		SDRCore = 5,
		SDRSource = 6,

		LegacyPack = 7,

		Bundle = 8
	}
}
