/*
 * Implementers expose a readable and writable CAP and Provincia string.
 */
namespace Common.Istat;

public interface IIstatCAP {
    string CAP { get; set; }
    string Provincia { get; set; }
}
