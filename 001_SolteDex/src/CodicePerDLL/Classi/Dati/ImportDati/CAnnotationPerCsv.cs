/*
 * Marks a property as a CSV column; Ordine gives its sort key and Titolo its header.
 */
using System;

namespace CodicePerDLL.Classi.Dati.ImportDati
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CAnnotationPerCsv : Attribute
    {
        public int Ordine { get; set; }
        public string Titolo { get; set; }
    }
}
