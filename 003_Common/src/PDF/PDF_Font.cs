/*
 * Four fonts numbered from 0, with Arial as the default value.
 */
namespace Common.PDF;

public enum PDF_Font {
    Arial = 0,
    Helvetica = 1,
    LiberationSans = 2,
    HankenGrotesk = 3
}
