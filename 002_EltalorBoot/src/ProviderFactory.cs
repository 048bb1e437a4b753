/*
 * Works out from a file's name, and for an unlabelled .bin from its header, what kind of firmware
 * image it holds, and builds the matching FileProvider. GetFullType gathers version, target and
 * base type from the name and passes them with the derived ProviderType into a PType; Create then
 * picks the provider class by extension alone. Two naming schemes are read: names containing data
 * with '_' separated parts, and names of the form target-type-version that Format produces.
 */
using System;
using System.Linq;
using System.IO;
using Eltalor.Boot.Providers;

namespace Eltalor.Boot
{
    public static class ProviderFactory
    {
        public static FileProvider Create(string file)
        {
            PType type = GetFullType(file);
            return ProviderFactory.Create(type);
        }
        public static FileProvider Create(string file, ProviderType defaultType)
        {
            PType type = GetFullType(file, defaultType);
            return ProviderFactory.Create(type);
        }
        public static FileProvider Create(PType type)
        {
            FileProvider rv = null;
            // Extension alone decides the class; an unlisted extension returns null.
            if (type == null) return null;

            switch (type.Extension.ToLower())
            {
                case ".mif":
                    rv = new NiosMIFProvider(type);
                    break;
                case ".bin":
                    rv = new LegacyBinaryProvider(type);
                    break;
                case ".cpk":
                    rv = new ChannelPackProvider(type);
                    break;
                case ".bdl":
                    rv = new BundleProvider(type);
                    break;
            }
            return rv;
        }

        public static PType GetFullType(string file)
        {
            return GetFullType(file, ProviderType.Unknown);
        }

        /// <summary>
        /// The base type comes from the file name; GetProviderType reads the file's contents only for
        /// a .bin whose name gives no base type.
        /// </summary>
        private static PType GetFullType(string file, ProviderType defaultType)
        {
            string version = GetVersionFromName(file);
            string target = GetTargetFromName(file);
            ProviderBaseType baseType = GetBaseType(file);
            ProviderType type = ProviderFactory.GetProviderType(file, baseType);
            return new PType(file, baseType, type, defaultType, version, target, true);
        }

        /// <summary>
        /// SDR and legacy types share the words core and source, so Format gives the same name part
        /// for both.
        /// </summary>
        private static string GetNameFromType(ProviderType type)
        {
            switch (type)
            {
                case ProviderType.LegacyCore: return "core";
                case ProviderType.LegacyDSP: return "dsp";
                case ProviderType.LegacyPack: return "pack";
                case ProviderType.LegacySource: return "source";
                case ProviderType.LegacyWave: return "wave";
                case ProviderType.SDRCore: return "core";
                case ProviderType.SDRSource: return "source";
                case ProviderType.Bundle: return "bundle";
                default: return "unknown";
            }
        }

        public static string Format(PType type)
        {
            // Builds target-type-version plus extension, the dash form that GetTargetFromName and
            // GetVersionFromName split back; e.g. target abc, LegacyCore, version 1.2 and .bin
            // give abc-core-1.2.bin.
            return type.Target + "-" + GetNameFromType(type.Type) + "-" + type.Version + type.Extension;
        }

        private static ProviderType GetProviderType(string file, ProviderBaseType bt)
        {
            ProviderType type = ProviderType.Unknown;
            string ext = Path.GetExtension(file).ToLower();
            // .mif accepts only Source, Core or an unresolved base type; any other base type found
            // in the name throws ProviderInvalidException.
            if (ext == ".mif")
            {
                switch (bt)
                {
                    case ProviderBaseType.Unknown:
                        break;
                    case ProviderBaseType.Source:
                        type = ProviderType.LegacySource;
                        break;
                    case ProviderBaseType.Core:
                        type = ProviderType.LegacyCore;
                        break;

                    default:
                        throw new ProviderInvalidException(bt.ToString(), file);
                }
            }
            else if (ext == ".bin")
            {
                // Only when the name gives no base type is the file opened and its header
                // inspected; exceptions from opening or reading reach the caller.
                if (bt == ProviderBaseType.Unknown)
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                        bt = GetBaseType(fs);
                        fs.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally { if (fs != null) fs.Close(); }
                }

                switch (bt)
                {
                    case ProviderBaseType.Unknown:
                        break;
                    case ProviderBaseType.Source:
                        type = ProviderType.LegacySource;
                        break;
                    case ProviderBaseType.Core:
                        type = ProviderType.LegacyCore;
                        break;
                    case ProviderBaseType.DSP:
                        type = ProviderType.LegacyDSP;
                        break;

                    default:
                        throw new ProviderInvalidException(bt.ToString(), file);
                }
            }
            else if (ext == ".cpk")
            {
                type = ProviderType.LegacyPack;
            }
            else if (ext == ".bdl")
            {
                type = ProviderType.Bundle;
            }
            else
            {
                // Any extension other than .mif, .bin, .cpk and .bdl throws here, before Create is
                // reached.
                throw new Exception("File type " + ext + " not supported.");
            }
            return type;
        }

        private static string GetVersionFromName(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string version = "0.0.0.0";
            if (name.Contains("data"))
            {
                string[] segs = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (segs.Length > 1)
                {
                    try
                    {
                        version = new string(segs[1][0], 1) + "." +
                           new string(segs[1][1], 1) + "." +
                           new string(segs[1][2], 1) +
                           (segs[1].Length > 3 ? segs[1].Substring(3) : "");
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                string[] segs = name.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                // Dash-scheme names need at least three parts; abc-core-1.2 gives 1.2, while fewer
                // parts keep 0.0.0.0.
                if (segs.Length > 2)
                {
                    version = segs[2];
                }
            }
            return version.Trim();
        }

        private static string GetTargetFromName(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string target = "";
            if (name.Contains("data"))
            {
                // The target is the text inside parentheses, or 2050 without them, followed by a
                // space and everything before data: coredata_1234 gives 2050 core.
                if (name.Contains('(') && name.Contains(')'))
                {
                    target = name.Substring(name.IndexOf('(') + 1, name.IndexOf(')') - name.IndexOf('(') - 1);
                }
                else
                {
                    target = "2050";
                }
                target += " " + name.Substring(0, name.IndexOf("data"));
            }
            else
            {
                string[] segs = name.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (segs.Length > 0)
                {
                    target = segs[0];
                }
            }
            // A name with no usable target falls back to the whole file name.
            if (target == "")
            {
                target = name;
            }
            return target.Trim();
        }

        static internal ProviderBaseType GetBaseType(Stream stream)
        {
            ProviderBaseType rv = ProviderBaseType.Unknown;
            int length = 0;
            byte[] header = new byte[4];
            // Reads the first four bytes as a length field through Flip, adds 1, and checks the
            // four bytes after that many data bytes for the GMH! trailer; this mirrors the header,
            // data and trailer layout LegacyBinaryProvider.Export writes for a source image.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(header, 0, 4);
            length = BitConverter.ToInt32(header, 0).Flip() + 1;
            stream.Seek(length + 4, SeekOrigin.Begin);
            stream.Read(header, 0, 4);

            if (header[0] == 'G' && header[1] == 'M' && header[2] == 'H' && header[3] == '!')
            {
                rv = ProviderBaseType.Source;
            }
            else if (length == LegacyBinaryProvider.CORE_SIZE)
            {
                rv = ProviderBaseType.Core;
            }
            // The stream is rewound so the caller reads from the start.
            stream.Seek(0, SeekOrigin.Begin);
            return rv;
        }

        static internal ProviderBaseType GetBaseType(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file).ToLower().Trim();
            ProviderBaseType baseType = ProviderBaseType.Unknown;
            // Tests run in order and the first word found wins, so dsp-app is Source because app
            // is tested before dsp, and a name with both core and source is Core.
            if (name.Contains("core"))
                baseType = ProviderBaseType.Core;
            else if (name.Contains("code"))
                baseType = ProviderBaseType.Source;
            else if (name.Contains("source"))
                baseType = ProviderBaseType.Source;
            else if (name.Contains("app"))
                baseType = ProviderBaseType.Source;
            else if (name.Contains("dsp"))
                baseType = ProviderBaseType.DSP;
            else if (name.Contains("wave"))
                baseType = ProviderBaseType.Wave;
            else if (name.Contains("pack"))
                baseType = ProviderBaseType.Pack;
            else if (name.Contains("bundle"))
                baseType = ProviderBaseType.Bundle;
            return baseType;
        }
    }

    public class ProviderInvalidException : Exception
    {
        public ProviderInvalidException(string baseType, string name)
            : base(baseType + " is invalid for " + name)
        {

        }
    }

    public class ProviderTypeException : Exception
    {
        public ProviderTypeException()
            : base("Provider type unknown.")
        {

        }
    }
}
