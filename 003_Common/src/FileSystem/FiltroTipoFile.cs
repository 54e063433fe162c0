/*
 * File filters numbered in steps of ten, with TuttiIFile as the zero default.
 */
namespace Common.FileSystem {
    public enum FiltroTipoFile {
        TuttiIFile = 0,
        Immagini = 10,
        Bancari = 20,
    }
}
