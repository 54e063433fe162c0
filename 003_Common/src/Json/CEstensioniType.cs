using System.Reflection;

namespace Common.Json;

public static class CEstensioniType
{
	/// <summary>
	/// Properties come base class first, then derived, because the stack reverses the upward walk.
	/// </summary>
	public static List<PropertyInfo> GetProprietà(this Type pTipo,List<Type> pTipi = null) {
		var _Tipo = pTipo;
		var _Properties = new List<PropertyInfo>();
		var _Stack = new Stack<Type>();
		while(_Tipo != null && _Tipo != typeof(object)){
			// Mettiamo nello Stack il tipo corrente e risaliamo alla classe base
			_Stack.Push(_Tipo);
			_Tipo = _Tipo.BaseType;
		}
		while (_Stack.Count > 0) {
			var _ItemType = _Stack.Pop();
			// DeclaredOnly stops inherited properties from being collected twice while walking
			// the hierarchy, and an override is left to the base type that declares the property.
			var _Dichiarate = _ItemType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(x => { var m = x.GetMethod ?? x.SetMethod; return m is null || m.GetBaseDefinition().DeclaringType == m.DeclaringType; });
			if (pTipi is null) {
				_Properties.AddRange(_Dichiarate);
			} else {
				// A property matches if its type is assignable to one of pTipi, or it is a List<>
				// of such an element type.
				_Properties.AddRange(_Dichiarate
					.Where(x => pTipi.Any(t => t.IsAssignableFrom(x.PropertyType) ||
					                           x.PropertyType.IsGenericType &&
					                           x.PropertyType.GetGenericTypeDefinition() == typeof(List<>) &&
					                           t.IsAssignableFrom(x.PropertyType.GetGenericArguments()[0]))
					)
				);
			}
		}
		return _Properties;
	}

	public static List<PropertyInfo> GetProprietà<T>(this Type pTipo) {
		return pTipo.GetProprietà([typeof(T)]);
	}
	
	/// <summary>
	/// Non-generic types such as string or ArrayList always return false here.
	/// </summary>
	public static bool IsGenericEnumerable(this Type pTipo) {
		if (pTipo.IsGenericType) {
			return pTipo.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
		}

		return false;
	}
}
