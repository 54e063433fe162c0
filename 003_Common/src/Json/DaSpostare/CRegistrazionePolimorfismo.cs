/*
 * Builds one System.Text.Json type-info resolver that enables polymorphic handling for every type
 * in Globale.LoadedTypes. One HierarchicalTypeInfoResolver is created per loaded type, and it
 * lists that type's concrete loaded subclasses as derived types. TypeInfoCombiner queries all of
 * these resolvers for a requested type and merges their derived-type lists into the first non-null
 * result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;


namespace Common.Json.DaSpostare;

public static class CRegistrazionePolimorfismo
	{
	public static TypeInfoCombiner ClassesHierarchy => _classesHierarchy.Value;

	/// <summary>
	/// Lazy built from a factory defaults to thread-safe execution, so the resolver list is built
	/// once, on the first read of ClassesHierarchy.
	/// </summary>
	private static readonly Lazy<TypeInfoCombiner> _classesHierarchy = new(() =>
		{
		return CostruisciGerarchieTipi();
		});

	private static TypeInfoCombiner CostruisciGerarchieTipi()
		{
		List<IJsonTypeInfoResolver> Risultato = [];

		foreach (Type ClasseRadice in Globale.LoadedTypes)
			{
			// A generic type argument cannot come from a runtime Type variable, so the resolver
			// type is closed and instantiated through reflection.
			IJsonTypeInfoResolver r = Activator.CreateInstance(typeof(HierarchicalTypeInfoResolver<>).MakeGenericType(ClasseRadice)) as IJsonTypeInfoResolver;
			Risultato.Add(r);
			}

		TypeInfoCombiner c = new TypeInfoCombiner(Risultato);
		return c;
		}
	}

public class TypeInfoCombiner : IJsonTypeInfoResolver
	{
	private readonly List<IJsonTypeInfoResolver> _resolvers;

	public TypeInfoCombiner(List<IJsonTypeInfoResolver> pResolvers)
		{
		_resolvers = pResolvers;
		}

	/// <summary>
	/// Resolvers are asked in list order. The first non-null info becomes the result, and later
	/// ones only add derived types to it. With no resolvers, or only null answers, the result is
	/// null.
	/// </summary>
	public JsonTypeInfo GetTypeInfo(Type pType, JsonSerializerOptions pOptions)
		{
		JsonTypeInfo Risultato = null;
		foreach (IJsonTypeInfoResolver typeInfoResolver in _resolvers)
			{
			JsonTypeInfo ti = typeInfoResolver.GetTypeInfo(pType, pOptions);
			if (ti != null)
				{
				if (Risultato == null)
					{
					Risultato = ti;
					}
				else
					{
					CombineTypeInfo(Risultato, ti);
					}
				}
			}
		return Risultato;
		}

	private static void CombineTypeInfo(JsonTypeInfo pTarget, JsonTypeInfo pSource)
		{
		if (pSource.PolymorphismOptions != null)
			{
			pTarget.PolymorphismOptions ??= new JsonPolymorphismOptions();

			foreach (JsonDerivedType derivedType in pSource.PolymorphismOptions.DerivedTypes)
				{
				// Skips entries already present, so a derived type reported by several resolvers
				// is added only once.
				if (!pTarget.PolymorphismOptions.DerivedTypes.Contains(derivedType))
					{
					pTarget.PolymorphismOptions.DerivedTypes.Add(derivedType);
					}
				}
			}
		}
	}

public sealed class HierarchicalTypeInfoResolver<T> : DefaultJsonTypeInfoResolver
	{
	public HierarchicalTypeInfoResolver()
		{
		Modifiers.Add(typeInfo =>
			{
			// Leaves every type that is not exactly T, or is not an object, unchanged.
			if (typeInfo.Type != typeof(T)
				|| typeInfo.Kind != JsonTypeInfoKind.Object)
				{
				return;
				}

			typeInfo.PolymorphismOptions = new JsonPolymorphismOptions();

			if (!typeof(T).IsAbstract && !typeof(T).IsGenericType)
				{
				// se T è istanziabile, aggiunge a DerivedTypes anche il tipo base

				typeInfo.PolymorphismOptions.DerivedTypes.Add(new JsonDerivedType(typeof(T)));
				}

			// IsSubclassOf also matches indirect subclasses. Abstract ones are dropped because
			// they cannot be instantiated.
			List<Type> LoadedDerivedTypes = Globale.LoadedTypes
			   .Where(t => t.IsSubclassOf(typeof(T)) && !t.IsAbstract)
			   .ToList();

			foreach (Type derivedType in LoadedDerivedTypes)
				{
				typeInfo.PolymorphismOptions.DerivedTypes.Add(new JsonDerivedType(derivedType));
				}
			});
		}
	}
