namespace Common.Estensioni {
    public static class CEstensioniChar {

        /// <summary>
        /// Indica il carattere nullo '\0', cioè nessun carattere impostato (es. nessun carattere di riempimento).
        /// </summary>
        public static bool IsNull(this char pCarattere) {
            return pCarattere == '\0';
        }

        /// <summary>
        /// Codice ASCII del carattere; i caratteri oltre U+007F danno '?' (come la codifica ASCII), mai una cifra o una lettera.
        /// </summary>
        public static byte ToAscii(this char pCarattere) {
            return pCarattere <= '\u007F' ? (byte)pCarattere : (byte)'?';
        }
    }
}
