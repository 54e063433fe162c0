namespace Common.Json; 

// L'Attributo che serve per dichiarare l'identificativo
[AttributeUsage(AttributeTargets.Class)]
public class JsonDiscriminatorAttribute : Attribute {
    /// <summary>
    /// The value written to "$tipo"; it must be unique among types derived from the same base.
    /// </summary>
    public string Tipo { get; }
    public JsonDiscriminatorAttribute(string tipo) => Tipo = tipo;
}
