using System.Reflection;

namespace Common.Istanza.Cache;

public static class CCacheDefaultType
{
    /// <summary>
    ///     Gets the default value for a Type, Same as C#'s "default(T)"
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static object? GetDefault(Type type)
    {
        // The dictionary is not thread-safe, so access to it is serialised by locking it.
        Func<object>? del;
        lock (_cache)
        if (!_cache.TryGetValue(type, out del))
        {
            MethodInfo? getDefault = typeof(CCacheDefaultType)
               .GetMethod("GetDefaultGeneric", BindingFlags.Static | BindingFlags.NonPublic)
               .MakeGenericMethod(type);

            // For value types, the generic method boxes default(T), so the delegate returns for
            // example 0 for int and null for reference types.
            del = (Func<object>)getDefault.CreateDelegate(typeof(Func<object>));

            _cache[type] = del;
        }

        return del();
    }

    private static object? GetDefaultGeneric<T>()
    {
        return default(T);
    }

    /// <summary>
    /// One delegate per type; entries are never removed.
    /// </summary>
    private static readonly Dictionary<Type, Func<object>> _cache = new Dictionary<Type, Func<object>>();
}
