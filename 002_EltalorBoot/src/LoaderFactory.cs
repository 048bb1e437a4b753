/*
 * Turns a file into a Loader holding one or more provider and protocol pairs. A bundle is opened
 * and split into one provider per entry, each filled from its in-memory bytes, while any other
 * file yields a single provider. CreateProtocol picks the protocol from the provider's type.
 */
using System;
using System.IO;

using Eltalor.IO;
using Eltalor.Boot.Protocols;

namespace Eltalor.Boot
{
    public static class LoaderFactory
    {
        public static IProtocol CreateProtocol(IProvider cp)
        {
            IProtocol protocol = null;
            // Core and source images share LegacyProtocol; any other type, Bundle included,
            // throws.
            switch (cp.PType.Type)
            {
                case ProviderType.LegacyCore:
                    protocol = new LegacyProtocol();
                    break;
                case ProviderType.LegacySource:
                    protocol = new LegacyProtocol();
                    break;
                case ProviderType.LegacyDSP:
                    protocol = new LegacyDSPProtocol();
                    break;
                case ProviderType.LegacyPack:
                    protocol = new ChannelPackProtocol();
                    break;
                default:
                case ProviderType.Unknown:
                    throw new Exception("Do not know how to handle unknown code provider.");
            }
            return protocol;
        }

        public static Loader Create(string file, ProviderType defaultType)
        {
            FileProvider provider = ProviderFactory.Create(file, defaultType);
            Loader loader = new Loader();
            if (provider is Providers.BundleProvider)
            {
                Providers.BundleProvider bp = (Providers.BundleProvider)provider;
                bp.Fill();
                // Contents[i] and Sections[i] describe the same entry, because BundleProvider.Fill
                // builds both in one pass.
                for (int i = 0; i < bp.Contents.Length; i++)
                {
                    FileProvider cp = ProviderFactory.Create(PType.Parse(bp.Contents[i]));
                    using (MemoryStream ms = new MemoryStream(bp.Sections[i].Data))
                    {
                        cp.Fill(ms);
                    }
                    loader.Add(CreateProtocol(cp), cp, 2500);
                }
            }
            else
            {
                // The single provider is handed over without being filled here.
                loader.Add(CreateProtocol(provider), provider, 0);
            }
            return loader;
        }
    }
}
