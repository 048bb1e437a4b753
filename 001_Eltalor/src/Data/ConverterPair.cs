/*
 * Holds a pair of delegates, To from inputT to outputT and From back. It exposes them through
 * three interfaces, so callers that know only one of the two types, or neither, can still convert.
 * Every object parameter is cast to the delegate's argument type, so an argument of the wrong
 * runtime type throws InvalidCastException.
 */
using System;
using System.Linq;

namespace Eltalor.Data
{
    public interface IConverterPair
    {
        object ToObj(object obj);
        object FromObj(object obj);
    }

    public interface IConverterPairOut<outT>
    {
        outT ToOut(object obj);
        object FromOut(outT obj);
    }
    public interface IConverterPairInput<inT>
    {
        object ToIn(inT obj);
        inT FromIn(object obj);
    }

    public class ConverterPair<inputT, outputT> : IConverterPairOut<outputT>, IConverterPairInput<inputT>, IConverterPair
    {
        public ConverterPair(Converter<inputT, outputT> to, Converter<outputT, inputT> from)
        {
            this.To = to;
            this.From = from;
        }

        public Converter<inputT, outputT> To { get; private set; }
        public Converter<outputT, inputT> From { get; private set; }

        #region IConverterPairOut<outputT> Members

        public outputT ToOut(object obj)
        {
            return To((inputT)obj);
        }

        /// <summary>
        /// The inputT result is returned boxed as object.
        /// </summary>
        public object FromOut(outputT obj)
        {
            return From(obj);
        }

        #endregion

        #region IConverterPairInput<inputT> Members

        /// <summary>
        /// The outputT result is returned boxed as object.
        /// </summary>
        public object ToIn(inputT obj)
        {
            return To(obj);
        }

        public inputT FromIn(object obj)
        {
            return From((outputT)obj);
        }

        #endregion

        #region IConverterPair Members

        public object ToObj(object obj)
        {
            return To((inputT)obj);
        }

        public object FromObj(object obj)
        {
            return From((outputT)obj);
        }

        #endregion
    }
}
