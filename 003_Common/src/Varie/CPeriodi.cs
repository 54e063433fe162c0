/*
 * Static operations on sets of periods: ordering, removing repeats, picking one by its bounds and
 * merging into one span. Combina resolves overlaps, Compatta moves ends so each touches the next
 * start, and GetMancanti finds uncovered days, which RiempiBuchi adds to the list.
 * DateOnly.MinValue and DateOnly.MaxValue act as open bounds, and GetMancanti and Compatta test
 * for them before calling AddDays. RimuoviDuplicati returns fresh instances holding only dal and
 * al, so Combina edits copies. Compatta and RiempiBuchi change the caller's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Entità;
using Common.Estensioni;
using Common.Utility;

namespace Common.Varie
{
    static class CPeriodi
    {
        /// <summary>
        /// Ordina i periodi per data di inizio e data di fine.
        /// </summary>
        //====================================================
        public static IEnumerable<T> Ordina<T>(IEnumerable<T> pPeriodi, bool pOrdinamentoCrescente = true) where T : CPeriodo
        //====================================================
        {
            // Both keys use the same direction; the result is lazy and holds the same instances,
            // not copies.
            if (pOrdinamentoCrescente)
                return pPeriodi.OrderBy(x => x.dal).ThenBy(x => x.al);
            else
                return pPeriodi.OrderByDescending(x => x.dal).ThenByDescending(x => x.al);
        }
        //====================================================
        public static CPeriodo GetUnico(IEnumerable<CPeriodo> pPeriodi)
        //====================================================
        {
            CPeriodo x = null;
            // Null means empty input. Gaps are covered too: {1-1..31-1, 1-3..31-3} gives
            // 1-1..31-3.
            var lista = Ordina(pPeriodi).ToList();
            if (CUtilityCommon.IEnumerable_IsEmpty(lista) == false)
            {
                x = new CPeriodo();
                // The start comes from the earliest start and the end from the largest end:
                // {1-1..31-12, 1-2..28-2} gives 1-1..31-12.
                x.dal = lista[0].dal;
                x.al = lista.Max(p => p.al);
            }
            return x;
        }
        //====================================================
        public static T GetPeriodo<T>(List<T> pPeriodi, DateOnly pDal, DateOnly pAl) where T : CPeriodo
        //====================================================
        {
            // Both bounds must match exactly; the result is null when no period matches.
            return pPeriodi.Where(x => x.dal == pDal && x.al == pAl).FirstOrDefault();
        }

        //====================================================
        public static List<T> GetPeriodi<T>(T pPeriodo)
        //====================================================
        {
            return new List<T> { pPeriodo };
        }
        //====================================================
        public static IEnumerable<T> RimuoviDuplicatiEdOrdina<T>(IEnumerable<T> pPeriodi, bool pOrdinamentoCrescente = true) where T : CPeriodo, new()
        //====================================================
        {
            return Ordina(RimuoviDuplicati(pPeriodi), pOrdinamentoCrescente);
        }
        //====================================================
        public static IEnumerable<T> RimuoviDuplicati<T>(IEnumerable<T> pPeriodi) where T : CPeriodo, new()
        //====================================================
        {
            // Grouping by an anonymous type compares dal and al by value. Each group yields a new
            // T with only those two fields, so extra data such as a CPeriodo_Tabella total is left
            // at its default. The query is lazy and builds new instances on each enumeration.
            return pPeriodi.GroupBy(x => new { x.dal, x.al }).Select(x =>
            {
                T periodo = new T();
                periodo.dal = x.Key.dal;
                periodo.al = x.Key.al;
                return periodo;
            });

        }
        //====================================================
        public static List<T> Combina<T>(List<T> pPeriodi) where T : CPeriodo, new()
        //====================================================
        {
            List<T> periodi = new List<T>();
            if (pPeriodi.Any() == true)
            {
                // ToList fixes the fresh copies once, so the edits below persist in them and never
                // reach the caller's objects.
                List<T> pListaOrdinata = RimuoviDuplicatiEdOrdina(pPeriodi).ToList();
                periodi.Add(pListaOrdinata[0]);
                for (int i = 1; i < pListaOrdinata.Count; i++)
                {
                    T periodoCorrente = pListaOrdinata[i];
                    T ultimoPeriodoTabella = periodi.Last();
                    bool aggiungi = true;
                    // The current period runs past the last kept one, and where they overlap its
                    // start moves to the day after the last end. Example: last 1-1..31-1 with
                    // current 15-1..28-2 gives current 1-2..28-2. Without overlap it is added
                    // unchanged, keeping the gap.
                    if (ultimoPeriodoTabella.al < periodoCorrente.al)
                    {
                        if (ultimoPeriodoTabella.al >= periodoCorrente.dal)
                        {
                            if (ultimoPeriodoTabella.al < pListaOrdinata.Max(x => x.al))
                            {
                                periodoCorrente.dal = ultimoPeriodoTabella.al.AddDays(1);
                            }
                            else
                            {
                                Common.Istanza.Globale.App.StopIfDebugging();
                                aggiungi = false;
                            }
                        }
                        if (periodoCorrente.dal < ultimoPeriodoTabella.al)
                        {
                            if (ultimoPeriodoTabella.al < pListaOrdinata.Max(x => x.al))
                            {
                                periodoCorrente.dal = ultimoPeriodoTabella.al.AddDays(1);
                            }
                            else
                            {
                                Common.Istanza.Globale.App.StopIfDebugging();
                                aggiungi = false;
                            }
                        }
                        if (ultimoPeriodoTabella.al > periodoCorrente.dal)
                        {
                            ultimoPeriodoTabella.al = periodoCorrente.dal.AddDays(-1);
                        }

                        if (aggiungi) periodi.Add(periodoCorrente);
                    }
                    else
                    {
                        // The last kept piece is cut to end the day before the current start, and
                        // the current period is added. Whatever of the last piece lay beyond the
                        // current end becomes a new piece. Example: last 1-1..31-12 with current
                        // 1-4..30-4 gives 1-1..31-3, 1-4..30-4 and 1-5..31-12.
                        T nuovoPeriodoTabella = new T();
                        bool dividi = periodoCorrente.al < ultimoPeriodoTabella.al;
                        if (dividi) nuovoPeriodoTabella.dal = periodoCorrente.al.AddDays(1);
                        nuovoPeriodoTabella.al = ultimoPeriodoTabella.al;
                        ultimoPeriodoTabella.al = periodoCorrente.dal.AddDays(-1);
                        periodi.Add(periodoCorrente);
                        if (dividi) periodi.Add(nuovoPeriodoTabella);
                    }
                }

            }
            return periodi;
        }

        //====================================================
        public static List<CPeriodo> RiempiBuchi(List<CPeriodo> pPeriodi, DateOnly? pDal, DateOnly? pAl)
        //====================================================
        {
            // GetMancanti has finished reading pPeriodi before anything is appended, so adding to
            // the same list does not disturb that read. The caller's list keeps the added pieces.
            var mancanti = GetMancanti(pPeriodi, pDal, pAl);
            foreach (var item in mancanti)
            {
                pPeriodi.Add(item);
            }
            return Ordina(pPeriodi).ToList();
        }

        //====================================================
        public static List<CPeriodo> Compatta(List<CPeriodo> pPeriodi)
        //====================================================
        {
            // The sorted list is new but holds the caller's instances, so the ends changed below
            // change in the caller's periods too.
            var elementi = Ordina(pPeriodi).ToList();
            for (int i = 0; i < elementi.Count - 1; i++)
            {
                CPeriodo periodo = elementi[i];
                // An end at MaxValue is left alone, since AddDays(1) would pass the largest date.
                if (periodo.al < DateOnly.MaxValue)
                {
                    DateOnly giornoSuccessivo = periodo.al.AddDays(1);
                    // Any mismatch moves this end to the day before the next start, closing gaps
                    // and trimming overlaps alike. Example: 1-1..10-1 before 20-1..31-1 becomes
                    // 1-1..19-1, and 1-1..31-1 before 15-1..28-2 becomes 1-1..14-1. The last
                    // period keeps its end.
                    if (giornoSuccessivo != elementi[i + 1].dal)
                    {
                        periodo.al = elementi[i + 1].dal.AddDays(-1);
                    }
                }
            }
            return elementi;
        }

        //====================================================
        public static List<CPeriodo> GetMancanti(IEnumerable<CPeriodo> pPeriodiDaVerificare, DateOnly? pDal = null, DateOnly? pAl = null)
        //====================================================
        {
            // Sorting ascending lets the cursor sweep once from left to right.
            var periodi = RimuoviDuplicatiEdOrdina(pPeriodiDaVerificare);
            List<CPeriodo> mancanti = new List<CPeriodo>();
            CPeriodo Mancante;
            // Null bounds default to the whole DateOnly range, so an empty input yields one piece
            // spanning the bounds.
            DateOnly dalProgressivo = pDal ?? DateOnly.MinValue;
            DateOnly alProgressivo = pAl ?? DateOnly.MaxValue;
            bool coperto = false;
            foreach (var periodo in periodi)
            {
                // A gap runs from the cursor to the day before this start, capped at the upper
                // bound. AddDays(-1) runs only when the start is above the cursor, so it stays in
                // range. Example: bounds 1-1..31-12 with 1-2..31-3 and 1-5..30-6 give gaps
                // 1-1..31-1, 1-4..30-4, then 1-7..31-12 after the loop.
                if (dalProgressivo < periodo.dal && dalProgressivo <= alProgressivo)
                {
                    DateOnly fine = periodo.dal.AddDays(-1);
                    Mancante = new CPeriodo(dalProgressivo, fine < alProgressivo ? fine : alProgressivo);
                    mancanti.Add(Mancante);
                }
                // The cursor only moves forward, so a period nested in an earlier one leaves it
                // alone; a period reaching MaxValue ends the search to avoid overflow.
                if (periodo.al == DateOnly.MaxValue)
                {
                    coperto = true;
                    break;
                }
                if (periodo.al >= dalProgressivo && periodo.al < DateOnly.MaxValue)
                {
                    dalProgressivo = periodo.al.AddDays(1);
                }
            }
            // An inclusive comparison means a single leftover day equal to the upper bound is
            // reported too.
            if (!coperto && dalProgressivo <= alProgressivo)
            {
                Mancante = new CPeriodo(dalProgressivo, alProgressivo);
                mancanti.Add(Mancante);
            }
            return mancanti;
        }
    }
}
