using Common.Entità;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Common.Json;

/// <summary>
/// Enables polymorphic JSON for CBase and abstract subclasses by listing every concrete derived
/// type in the loaded assemblies.
/// </summary>
public class UniversalTypeResolver : DefaultJsonTypeInfoResolver {
	private static readonly ConcurrentDictionary<Type, List<JsonDerivedType>> _cache = new();

	public override JsonTypeInfo GetTypeInfo(Type type, JsonSerializerOptions options) {
		var typeInfo = base.GetTypeInfo(type, options);

		// Logica per CBase
		bool isCBase = type == typeof(CBase) || (type.IsAbstract && typeof(CBase).IsAssignableFrom(type));

		if (isCBase) {
			// Usa la cache o scansiona se non presente
			var derivedTypes = _cache.GetOrAdd(type, tBase => ScansionaTipiDerivati(tBase));

			if (derivedTypes.Any()) {
				typeInfo.PolymorphismOptions = new JsonPolymorphismOptions {
					TypeDiscriminatorPropertyName = "$tipo",
					UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FallBackToNearestAncestor
				};

				foreach (var jdt in derivedTypes) {
					typeInfo.PolymorphismOptions.DerivedTypes.Add(jdt);
				}
			}
		}

		return typeInfo;
	}

	private List<JsonDerivedType> ScansionaTipiDerivati(Type baseType) {
		// 1. Estraiamo il mapping: Tipo -> Discriminatore (anche collisioni con stessa tag)
		var candidati = AppDomain.CurrentDomain.GetAssemblies()
			.SelectMany(a => {
				try {
					return a.GetTypes();
				} catch {
					// Assemblies whose types cannot be loaded are skipped instead of stopping the
					// scan.
					return Type.EmptyTypes;
				}
			})
			.Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract && t != baseType)
			.Select(t => {
				// CERCA L'ATTRIBUTO: se c'è, usa il suo valore, se no usa il FullName
				var attr = t.GetCustomAttribute<JsonDiscriminatorAttribute>();
				// Without the attribute the full type name is the discriminator, so renaming or
				// moving a class changes its stored JSON.
				string tag = attr?.Tipo ?? t.FullName;
				return new { Tipo = t, Discriminatore = tag };
			}).ToList();

		// 2. *** ANTICOLLISIONE ***
		// Cerchiamo se ci sono discriminatori ripetuti (stesso 'tag')
		var collisioni = candidati
			.GroupBy(x => x.Discriminatore)
			.Where(g => g.Count() > 1)
			.Select(g => new {
				Tag = g.Key,
				Classi = string.Join(", ", g.Select(x => x.Tipo.Name))
			})
			.ToList();

		// Duplicate tags would make deserialization ambiguous, so any of them stops the mapping
		// with every clash listed.
		if (collisioni.Any()) {
			// Se trovi collisioni, l'utilità fa scoppiare il caos per debuggarti subito
			var dettagli = collisioni.Select(c =>
				$"Il discriminatore '{c.Tag}' è usato da più classi: {c.Classi}");

			throw new InvalidOperationException(
				"Errore fatale nella mappatura JSON: rilevati discriminatori duplicati.\n" +
				string.Join("\n", dettagli));
		}

		// 3. Se è tutto pulito, produciamo la lista finale
		return candidati
			.Select(x => new JsonDerivedType(x.Tipo, x.Discriminatore))
			.ToList();
	}
}

public static class JsonManager {
	// Opzioni di default espandibili

	public static JsonSerializerOptions GetDefaultOptions() {
		// A new options instance is built on every call.
		return new JsonSerializerOptions {
			TypeInfoResolver = new UniversalTypeResolver(), // Il motore di ricerca automatico
			WriteIndented = true, // Formattazione leggibile nel file .json
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			PropertyNameCaseInsensitive = true
		};
	}

	/// <summary>
	/// Serializza qualsiasi oggetto in una stringa JSON
	/// </summary>
	/// <param name = "obj">L'oggetto da serializzare</param>
	/// <returns>Stringa JSON</returns>
	public static string ToJson<T>(T obj) {
		return JsonSerializer.Serialize(obj, GetDefaultOptions());
	}

	/// <summary>
	/// Deserializza una stringa JSON in un oggetto del tipo T
	/// </summary>
	/// <param name="json">Stringa JSON</param>
	/// <typeparam name="T">Tipo dell'oggetto, può essere non del tipo radice</typeparam>
	/// <returns>Ritorna l'oggetto</returns>
	public static T FromJson<T>(string json) {
		return JsonSerializer.Deserialize<T>(json, GetDefaultOptions())!;
	}
}
