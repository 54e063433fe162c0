/*
 * A marker attribute with no members, for properties, parameters and return values.
 */
using Common.Entità;

namespace Common.Json.Xml;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
public class CXmlHideEnumerable : Attribute {}
