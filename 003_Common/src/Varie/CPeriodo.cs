/*
 * A range of days from dal to al with both ends inside the range, as the day-after and day-before
 * arithmetic in IntersecaCon shows. A new instance spans DateOnly.MinValue..DateOnly.MaxValue, and
 * these extremes act as open bounds here and in CPeriodi and CDateTime. Day counts and text are
 * delegated to CDateTimeBase. GetPeriodoSovrapposto finds the common part of two ranges, and
 * IntersecaCon builds on it to split two overlapping ranges into consecutive pieces.
 */
using System;
using System.Collections.Generic;
using Common.Entità;
using Common.Estensioni;

namespace Common.Varie
{
    /// <summary>
    /// Classe che descrive un possibile periodo di date.
    /// </summary>
    public class CPeriodo : CBaseConCampi
    //============
    {
        /// <summary>
        /// These defaults leave the range unbounded on both sides until set.
        /// </summary>
        public DateOnly dal { get; set; } = DateOnly.MinValue;
        public DateOnly al { get; set; } = DateOnly.MaxValue;
        public CPeriodo() { }
        /// <summary>
        /// Crea un periodo di date.
        /// </summary>
        /// <param name="pDal">Data di inizio</param>
        /// <param name="pAl">Data di fine</param>
        /// <param name="pDataInizioDefault">Valore da attribuire alla data di inizio se il parametro pDal è la data minima.</param>
        /// <param name="pDataFineDefault">Valore da attribuire alla data di fine se il parametro pAl è la data minima.</param>
        public CPeriodo(DateOnly pDal, DateOnly pAl, DateOnly? pDataInizioDefault = null, DateOnly? pDataFineDefault = null)
        //================================================
        {
            this.dal = pDal;
            this.al = pAl;
            // default(DateOnly) equals DateOnly.MinValue, so an unset start is replaced by
            // pDataInizioDefault when one is given.
            if (this.dal == DateOnly.MinValue && pDataInizioDefault != null)
            {
                this.dal = pDataInizioDefault.Value;
            }
            // The end default applies when pAl is MinValue, the DateOnly default value, not
            // MaxValue, so an end passed as MaxValue stays open.
            if (this.al == DateOnly.MinValue && pDataFineDefault != null)
            {
                this.al = pDataFineDefault.Value;
            }
        }
        public CPeriodo(DateTime pDal, DateTime pAl)
        {
            // The time of day is dropped from both values.
            this.dal = DateOnly.FromDateTime(pDal);
            this.al = DateOnly.FromDateTime(pAl);
        }
        //================================================
        public int GetNumeroGiorni()
        //================================================
        {
            return CDateTimeBase.GetNumeroGiorni(this.dal, this.al);
        }
        //================================================
        public string GetTesto(string pTesto1 = "dal", string pTesto2 = "al", string pTestoSeNullo = "", string pFormatoData = null)
        //================================================
        {
            return CDateTimeBase.GetTestoPeriodo(this.dal, this.al, pTesto1, pTesto2, pTestoSeNullo, pFormatoData);
        }

        //================================================
        public CPeriodo GetPeriodoSovrapposto(CPeriodo pPeriodo)
        //================================================
        {
            CPeriodo dr = new CPeriodo();
            // Comparisons are strict, so ranges sharing one day still overlap: 1-1..31-3 and
            // 31-3..30-6 give 31-3..31-3. Otherwise the later start and the earlier end are taken,
            // and disjoint ranges give null.
            if (this.dal > pPeriodo.al || this.al < pPeriodo.dal)
            {
                dr = null;
            }
            else
            {
                dr.dal = this.dal < pPeriodo.dal ? pPeriodo.dal : this.dal;
                dr.al = this.al < pPeriodo.al ? this.al : pPeriodo.al;
            }
            return dr;
        }
        //================================================
        public List<CPeriodo> IntersecaCon(CPeriodo pPeriodo)
        //================================================
        {
            List<CPeriodo> pPeriodi = new List<CPeriodo>();
            // The pieces cover the union of both ranges, each lying in only one range or in both;
            // disjoint ranges give an empty list.
            if (this.GetPeriodoSovrapposto(pPeriodo) != null)
            {
                //------------------this.------------------------------------
                //          |--------------------|
                //---x)----------------------
                if (this.dal == pPeriodo.dal && this.al == pPeriodo.al)
                {
                    // The argument instance itself goes into the list, not a copy; the middle
                    // piece of the next case is the argument too.
                    pPeriodi.Add(pPeriodo);
                }
                //x)---------------------------------------
                //          |--------------------|
                //
                else if (this.dal <= pPeriodo.dal && pPeriodo.al <= this.al)
                {
                    // The MinValue and MaxValue checks keep AddDays inside the DateOnly range.
                    if (pPeriodo.dal != DateOnly.MinValue)
                    {
                        // The inclusive comparison keeps a one-day leading piece.
                        if (this.dal <= pPeriodo.dal.AddDays(-1))
                            pPeriodi.Add(new CPeriodo(this.dal, pPeriodo.dal.AddDays(-1)));
                    }
                    pPeriodi.Add(pPeriodo);
                    if (pPeriodo.al != DateOnly.MaxValue)
                    {
                        if (pPeriodo.al.AddDays(1) <= this.al)
                            pPeriodi.Add(new CPeriodo(pPeriodo.al.AddDays(1), this.al));
                    }

                }
                //----this. ---------------------------------------
                //                     |------------p----------|
                //
                else if (pPeriodo.dal <= this.dal && pPeriodo.al <= this.al)
                {
                    // Here pPeriodo starts earlier and ends no later than this. Example: this
                    // 1-4..31-7 with pPeriodo 1-1..30-4 gives 1-1..31-3, 1-4..30-4, 1-5..31-7.
                    if (this.dal != DateOnly.MinValue)
                    {
                        if (pPeriodo.dal <= this.dal.AddDays(-1))
                            pPeriodi.Add(new CPeriodo(pPeriodo.dal, this.dal.AddDays(-1)));
                    }
                    pPeriodi.Add(new CPeriodo(this.dal, pPeriodo.al));
                    if (pPeriodo.al != DateOnly.MaxValue)
                    {
                        if (pPeriodo.al.AddDays(1) <= this.al)
                            pPeriodi.Add(new CPeriodo(pPeriodo.al.AddDays(1), this.al));
                    }
                }
                //            |-----this----------------|
                //----pPeriodo ---------------------------------------
                //
                else if (this.dal <= pPeriodo.dal && this.al < pPeriodo.al)
                {
                    // This ends strictly before pPeriodo, so the trailing piece is never empty and
                    // needs no emptiness check.
                    if (pPeriodo.dal != DateOnly.MinValue)
                    {
                        if (this.dal <= pPeriodo.dal.AddDays(-1))
                            pPeriodi.Add(new CPeriodo(this.dal, pPeriodo.dal.AddDays(-1)));
                    }
                    pPeriodi.Add(new CPeriodo(pPeriodo.dal, this.al));
                    if (this.al != DateOnly.MaxValue)
                    {
                        pPeriodi.Add(new CPeriodo(this.al.AddDays(1), pPeriodo.al));
                    }
                }
                //-PERIODOthis----------------------------------------
                //                      |--------------------p-----------|
                //
                else if (pPeriodo.dal <= this.dal && this.al < pPeriodo.al)
                {
                    // An equal start is taken by the previous case, so pPeriodo starts strictly
                    // earlier and the leading piece is never empty. The middle piece is a new copy
                    // of this.
                    if (this.dal != DateOnly.MinValue)
                    {
                        pPeriodi.Add(new CPeriodo(pPeriodo.dal, this.dal.AddDays(-1)));
                    }
                    pPeriodi.Add(new CPeriodo(this.dal, this.al));
                    if (this.al != DateOnly.MaxValue)
                    {
                        pPeriodi.Add(new CPeriodo(this.al.AddDays(1), pPeriodo.al));
                    }
                }
            }
            return pPeriodi;
        }
        //================================================
        public override string ToStringNoDebug
        //================================================
        {
            get
            {
                // Uses the same wording defaults as GetTesto.
                return CDateTimeBase.GetTestoPeriodo(this.dal, this.al, "dal", "al", "", null);
            }
        }
    }
}
