using Common.Istanza;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Tracciati.Record
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class CampoAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// La posizione del campo nella lista 
        /// </summary>
        public int Ordine { get; }
        #endregion
        #region Costruttore

        public CampoAttribute(int pOrdine)
        {
            // The error helper is called here without throw, so whether an Ordine of 0 or less is
            // actually rejected depends on that helper.
            if (pOrdine <= 0)
            {
                Globale.App.Errori.RaiseArgumentException("Il campo non può avere posizione minore o uguale a 0");
            }
            this.Ordine = pOrdine;
        }
        #endregion
    }
    /// <summary>
    /// Formato, Allineamento, CarattereRiempimento and Lunghezza all fall back to defaults when
    /// left unset: null, 0, '\0' and 0 (no fixed width).
    /// </summary>
    public abstract class ValoreAttribute : CampoAttribute
    {
        #region Properties
        /// <summary>
        /// Il formato del campo nel tracciato
        /// </summary>
        public string Formato { get; set; }

        /// <summary>
        /// L'allineamento del campo del tracciato
        /// </summary>
        public Allineamento Allineamento { get; set; }
        /// <summary>
        /// Il carattere di riempimento dei campi del tracciato
        /// </summary>
        public char CarattereRiempimento { get; set; }
        /// <summary>
        /// La lunghezza del campo del tracciato
        /// </summary>
        public int Lunghezza { get; set; }

        #endregion

        #region Costruttore
        public ValoreAttribute(int pOrdine) : base(pOrdine)
        {

        }
        #endregion
    }

    public class ListaAttribute : CampoAttribute
    {
        /// <summary>
        /// Il numero massimo di occorrenze
        /// </summary>
        public int NumeroMassimoOccorrenze { get; set; }
        /// <summary>
        /// This is the index given to the first list element on export; each following element gets
        /// the next one.
        /// </summary>
        public int IndiceDiPartenza { get; set; }

        public ListaAttribute(int ordine, int pIndiceDiPartenza) : base(ordine)
        {
            IndiceDiPartenza = pIndiceDiPartenza;
        }

    }
    /// <summary>
    /// Gli attributi non posizionali dipendono dall'ordine del campo nel tracciato e non dalla posizione nella stringa
    /// Usati per tracciati tipo csv
    /// </summary>
    public abstract class NonPosizionaleAttribute : ValoreAttribute
    {


        #region Costruttore
        public NonPosizionaleAttribute(int ordine) : base(ordine)
        {

        }
        #endregion

    }
    /// <summary>
    /// Gli attributi non posizionali dipendono dall'ordine del campo nel tracciato e non dalla posizione nella stringa
    /// Usati per tracciati tipo csv
    /// </summary>
    public class CSVAttribute : ValoreAttribute
    {
        #region Costruttore
        public CSVAttribute(int ordine) : base(ordine)
        {

        }
        #endregion
    }

    public class PosizionaleAttribute : ValoreAttribute
    {
        #region Properties

        /// <summary>
        /// Inizio is a 1-based column; if it is left at 0, a read starts at -1 and fails.
        /// </summary>
        public int Inizio { get; set; }
        #endregion
        #region Constructors
        public PosizionaleAttribute(int ordine) : base(ordine)
        {
        }

        public PosizionaleAttribute(int ordine, int lunghezza) : this(ordine)
        {
            this.Lunghezza = lunghezza;
        }

        /// <summary>
        /// Inizio is a 1-based column; for example Inizio 5 with Lunghezza 3 covers the characters
        /// from column 5 to column 7.
        /// </summary>
        public PosizionaleAttribute(int ordine, int inizio, int lunghezza) : this(ordine, lunghezza)
        {
            this.Inizio = inizio;
        }
        #endregion
    }
}
