/*
 * Keeps a process-wide registry that maps a Type to a converter between values of that type and
 * strings, seeded with built-in converters by the static constructor. AddConverter adds or
 * replaces an entry, Clear restores the seeded set, and GetConverter looks one up.
 */
using System;
using System.Collections.Generic;

namespace Eltalor.Data
{
    public static class StringSerializer
    {
        /// <summary>
        /// Shared by every caller in the process, so AddConverter and Clear affect all later
        /// lookups.
        /// </summary>
        static Dictionary<Type, IConverterPairOut<String>> converters;

        static StringSerializer()
        {
            converters = new Dictionary<Type, IConverterPairOut<String>>();

            InitialiseBaseConverters();
        }

        private static void InitialiseBaseConverters()
        {
            // The eight defaults cover string, int, float, double, decimal, bool, char and byte.
            // All but string format with Convert.ToString and read with Parse, both under the
            // current culture, so text written under one culture may not parse under another; for
            // example, 1.5 may be written as "1,5".
            AddConverter(
                typeof(String),
                new ConverterPair<String, String>(
                    str => str,
                    str => str)
                    );

            AddConverter(
                typeof(int),
                new ConverterPair<int, String>(
                    val => Convert.ToString(val),
                    str => int.Parse(str))
                    );

            AddConverter(
                typeof(float),
                new ConverterPair<float, String>(
                    val => Convert.ToString(val),
                    str => float.Parse(str))
                    );

            AddConverter(
                typeof(double),
                new ConverterPair<double, String>(
                    val => Convert.ToString(val), 
                    str => double.Parse(str))
                    );

            AddConverter(
                typeof(decimal),
                new ConverterPair<decimal, String>(
                    val => Convert.ToString(val), 
                    str => decimal.Parse(str))
                    );

            AddConverter(
                typeof(Boolean),
                new ConverterPair<bool, string>(
                    val => Convert.ToString(val), 
                    str => Boolean.Parse(str))
                    );

            AddConverter(
                typeof(Char),
                new ConverterPair<Char, String>(
                    val => Convert.ToString(val), 
                    str => Char.Parse(str))
                    );

            AddConverter(
                typeof(Byte),
                new ConverterPair<byte, String>(
                    val => Convert.ToString(val), 
                    str => Byte.Parse(str))
                    );
        }

        private static object GeneralToConvert(Object obj)
        {
            return Convert.ToString(obj);
        }

        public static void AddConverter(Type type, IConverterPairOut<String> converter)
        {
            // Replaces an existing entry, so registering int overrides the default; a SimpleTable
            // column that has already fetched a converter keeps its old one.
            if (converters.ContainsKey(type))
                converters[type] = converter;
            else
                converters.Add(type, converter);
        }

        public static void Clear()
        {
            // Drops every custom converter and reseeds the eight defaults.
            converters.Clear();

            InitialiseBaseConverters();
        }

        public static IConverterPairOut<String> GetConverter(Type type)
        {
            // An unregistered type throws KeyNotFoundException, and a null type throws
            // ArgumentNullException.
            return converters[type];
        }

        public static ConverterPair<inputT, String> GetConverter<inputT>(Type type)
        {
            // The cast needs inputT to match the registered type: GetConverter<long>(typeof(int))
            // throws InvalidCastException.
            return (ConverterPair<inputT, String>)converters[type];
        }
    }
}
