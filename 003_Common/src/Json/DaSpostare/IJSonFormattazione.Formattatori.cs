/*
 * Default interface methods that find formatting info per entity type in FormattatoriJson, keyed
 * by typeof(T), and can register it on demand. From the entity info they reach per-property info,
 * which NascondiProprietà uses to hide a property.
 */
using System;
using System.Collections.Generic;

namespace Common.Json.DaSpostare;

public partial interface IJSonFormattazione
	{
	#region	FormattatoriJson

	public CFormatterInfoEntità<T> GetFormattatoreEntità<T>(bool pCreaSeMancante) 
		{
		FormattatoriJson.TryGetValue(typeof(T), out CFormatterInfo Entità);
		
		// A new entry is created only when the lookup found nothing and pCreaSeMancante is true.
		// Otherwise a missing entry is returned as null, which the ?. in GetFormattatoreProprietà
		// carries through.
		if(Entità==null & pCreaSeMancante)
			{
			Entità = new CFormatterInfoEntità<T>();
			FormattatoriJson.Add(typeof(T), Entità);
			}

		return (CFormatterInfoEntità<T>)Entità;
		}

	public CFormatterInfoProprietà<TProprietà> GetFormattatoreProprietà<TEntità, TProprietà>(string pNomeProprietà = "", bool pCreaSeMancante = true)
		{
		return GetFormattatoreEntità<TEntità>(pCreaSeMancante)?.GetFormattatoreProprietà<TProprietà>(pNomeProprietà, pCreaSeMancante);
		}

	public CFormatterInfoProprietà<TProprietà> NascondiProprietà<TEntità, TProprietà>(string pNomeProprietà="")
		{
		// pCreaSeMancante defaults to true here, so a missing entity entry is created before the
		// property is looked up.
		CFormatterInfoProprietà<TProprietà> Formatter = GetFormattatoreProprietà<TEntità, TProprietà>(pNomeProprietà);
		Formatter.Visibilità = EVisibilità.Nascosta;
		return Formatter;
		}

	#endregion
	}
