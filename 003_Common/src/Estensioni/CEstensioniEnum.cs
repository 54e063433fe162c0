using System.Reflection;
using Common.Annotazioni;

namespace Common.Estensioni {
    public static class CEstensioniEnum {

        /// <summary>
        /// Valore numerico dell'enumerazione.
        /// </summary>
        public static int ToInt(this Enum pValore) {
            return Convert.ToInt32(pValore);
        }

        /// <summary>
        /// Codice indicato con [EnumMetadata] sul membro; senza attributo (o con codice null) il valore numerico come testo.
        /// </summary>
        public static string GetCodice(this Enum pValore) {
            FieldInfo? campo = pValore.GetType().GetField(pValore.ToString());
            return campo?.GetCustomAttribute<EnumMetadataAttribute>()?.Codice ?? pValore.ToInt().ToString();
        }
    }
}
