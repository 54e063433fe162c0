/*
 * Static date helpers over lists of CPeriodo: checking that a start precedes an end, merging a
 * list into one span and describing it, and summing day counts. They also replace open ends with
 * today, cross each period with the others, and read a period out of an entity by property name.
 * Most methods delegate to CPeriodi or to CPeriodo's own methods. The class has no fields, so no
 * state is kept between calls.
 */
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Validatori;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Common.Varie
{
    static class CDateTime
    {
        //====================================================
        static public bool ValidaDalAl(out CEsitoBase pEsito, DateOnly pDal, DateOnly pAl)
        //====================================================
        {
            // Both dates are taken at midnight, so a same-day period (dal equal to al) fails the
            // check just like an inverted one.
            return CDateTime.ValidaDalAl(out pEsito, pDal.ToDateTime(TimeOnly.MinValue), pAl.ToDateTime(TimeOnly.MinValue));
        }

        //====================================================
        static public string GetTestoPeriodo(List<CPeriodo> pPeriodi, string pTesto1 = "dal", string pTesto2 = "al", string pTestoSeNullo = "", string pFormatoData = null)
        //====================================================
        {
            // An empty list makes GetUnico return null, so the method returns null rather than
            // pTestoSeNullo. Gaps between periods are swallowed by the merged span.
            var res = CPeriodi.GetUnico(pPeriodi);
            return res?.GetTesto(pTesto1, pTesto2, pTestoSeNullo, pFormatoData);
        }

        //====================================================
        static public int GetNumeroGiorni(List<CPeriodo> pPeriodi)
        //====================================================
        {
            // Overlapping days are counted once for each period that holds them; an empty list
            // gives 0.
            int n = pPeriodi.Sum(x => x.GetNumeroGiorni());
            return n;
        }

        //====================================================
        static public List<CPeriodo> GetPeriodoRielaborato(List<CPeriodo> pListaPeriodi)
        //====================================================
        {
            List<CPeriodo> periodi = new List<CPeriodo>();
            foreach (var periodoIngresso in pListaPeriodi)
            {
                // New objects are built, so the caller's periods are untouched and only dal and al
                // are carried over.
                CPeriodo periodoUscita = new CPeriodo();
                periodoUscita.dal = (periodoIngresso.dal);
                // DateOnly.MaxValue marks an open end, which is cut to today: a period from 1-1
                // with no end becomes 1-1..today.
                if (periodoIngresso.al == DateOnly.MaxValue)
                {
                    periodoUscita.al = (DateOnly.FromDateTime(DateTime.Today));
                }
                else
                {
                    periodoUscita.al = (periodoIngresso.al);
                }
                periodi.Add(periodoUscita);
            }
            return periodi;
        }

        //====================================================
        static public List<CPeriodo> GetPeriodiIntersezione(List<CPeriodo> pPeriodiIngresso)
        //====================================================
        {
            List<CPeriodo> pPeriodiUscita = new List<CPeriodo>();
            foreach (var periodoIngresso in pPeriodiIngresso)
            {
                // Every other element is crossed with this one, so each pair is visited twice, as
                // A with B and B with A. Both results are appended and repeats are not removed.
                var altriPeriodiIngresso = pPeriodiIngresso.Where(p => p != periodoIngresso).ToList();
                foreach (var altroPeriodoIngresso in altriPeriodiIngresso)
                {
                    pPeriodiUscita.AddRange(periodoIngresso.IntersecaCon(altroPeriodoIngresso));
                }
            }
            return pPeriodiUscita;
        }
        //====================================================
        static public bool ValidaDalAl(out CEsitoBase pEsito, DateTime pDal, DateTime pAl)
        //====================================================
        {
            // The outcome starts as OK and turns into an error only when the start is not strictly
            // before the end.
            pEsito = new CEsitoBase(EsitoOperazione.OK, "");
            pEsito.Titolo = "Verifica intervallo date";
            if (pDal >= pAl)
            {
                pEsito.Risultato = EsitoOperazione.Errore;
                pEsito.Descrizione = "La data di inizio deve essere minore della data di fine";
            }
            return pEsito.IsOK;
        }
        //====================================================
        static public T GetPeriodo<T>(CBaseConCampi pEntità, string pNomeCampoDal = "dal", string pNomeCampoAl = "al", DateOnly? pDataMinima = null, DateOnly? pDataMassima = null) where T : CPeriodo, new()
        //====================================================
        {
            T periodo = new T();
            // The property value is unboxed directly to DateOnly, so the named property has to
            // hold a DateOnly.
            var d = (DateOnly)pEntità.GetPropertyValue(pNomeCampoDal);
            // The start is clamped up: dal 1-1 with pDataMinima 1-3 gives 1-3, and a null
            // pDataMinima keeps the stored value. The end is clamped down to pDataMassima the same
            // way.
            periodo.dal = (pDataMinima != null && d < pDataMinima) ? pDataMinima.Value : d;
            d = (DateOnly)pEntità.GetPropertyValue(pNomeCampoAl);
            periodo.al = (pDataMassima != null && d > pDataMassima) ? pDataMassima.Value : d;
            return periodo;
        }
        //====================================================
        static public IEnumerable<T> GetPeriodi<T>(IEnumerable<CBaseConCampi> pElementi, string pNomeCampoDal = "dal", string pNomeCampoAl = "al") where T : CPeriodo, new()
        //====================================================
        {
            // No clamping bounds are passed, and Select is lazy, so every enumeration reads the
            // entities again.
            return pElementi.Select(x => GetPeriodo<T>(x, pNomeCampoDal, pNomeCampoAl));
        }
    }
}
