/*
 * Pairs a named resource with its stream so both travel together, and disposing the pair disposes
 * the stream; the abstract provider base can only be constructed by subclasses.
 */
using System;
using System.IO;
using Common.GestioneErrori;

namespace Common.Istanza
{
    public abstract class ResourcesProvider
    {
        protected ResourcesProvider()
        {
        }
    }

    public class COggettoRisorsa : IDisposable
    {
        public Stream Stream { get; internal set; }
        public string NomeRisorsa { get; internal set; }
        public COggettoRisorsa(string pNomeRisorsa, Stream pStream)
        {
            NomeRisorsa = pNomeRisorsa;
            Stream = pStream;
        }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
