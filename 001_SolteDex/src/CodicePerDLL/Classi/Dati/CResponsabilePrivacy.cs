/*
 * Models a party with a privacy role: its identity, address and contacts, plus display strings
 * derived from them. CopiaDatiDaProfilo fills most fields from a CConfigurazioneProfilo. The
 * read-only properties then build keys and text by joining whichever parts are set, with null or
 * empty parts turned into empty strings.
 */
using SolteDex.Classi;
using System;

namespace CodicePerDLL.Classi.Dati
{
    public class CResponsabilePrivacy
    {
        public int Ordine { get; set; }
        public string? Titolo { get; set; }
        public string RagioneSociale { get; set; }
        public string? Presso { get; set; }
        public string Indirizzo { get; set; }
        public string? Civico { get; set; }
        /// <summary>
        /// Appends Civico after a space only when it is set. Indirizzo "Via A" with Civico "5"
        /// gives "Via A 5"; with no Civico it gives just "Via A".
        /// </summary>
        public string indirizzo_con_civico { get=>!string.IsNullOrEmpty(this.Civico)? this.Indirizzo + " " + this.Civico : this.Indirizzo;  }
        public string CAP { get; set; }
        public string CodiceCatastaleComune { get; set; }
        public string DescrizioneComune { get; set; }
        public string Provincia { get; set; }
        public string Localita { get; set; }
        public string Nazione { get; set; } = "IT";
        public string? CodiceFiscale { get; set; } = null;
        public string? PartitaIVA { get; set; } = null;
        public string? Email { get; set; }
        public string? Telefono { get; set; }
        public string? Cellulare { get; set; }
        public TipoResponsabilePrivacy_Enum TipoResponsabile { get; set; }
        public string DescrizioneTipoResponsabile
        {
            get
            {
                // Maps the three enum values to fixed Italian labels; any other value yields
                // "n.d.".
                switch (TipoResponsabile)
                {
                    case TipoResponsabilePrivacy_Enum.Principale:
                        return "Titolare del trattamento";
                    case TipoResponsabilePrivacy_Enum.Responsabile:
                        return "Responsabile del trattamento";
                    case TipoResponsabilePrivacy_Enum.Altro:
                        return "Altri incaricati";
                    default:
                        return "n.d.";
                }
            }
        }
        public string? Note { get; set; }
        public DateTime DataIncarico { get; set; }
        public string? Pec { get; set; }

        /// <summary>
        /// Concatenates tax code and VAT number, counting missing ones as empty. After
        /// CopiaDatiDaProfilo at most one of them is set, so the key is whichever is present, or ""
        /// when neither is.
        /// </summary>
        public string ChiaveLogica
        {
            get
            {
                var cf = string.IsNullOrEmpty(this.CodiceFiscale) ? "" : this.CodiceFiscale;
                var p_iva = string.IsNullOrEmpty(this.PartitaIVA) ? "" : this.PartitaIVA;

                return cf + p_iva;
            }
        }
        public string TitoloERagioneSociale
        {
            get
            {
                var titolo = string.IsNullOrEmpty(this.Titolo) ? "" : this.Titolo;
                // With no Titolo, only the trimmed RagioneSociale is returned. Otherwise it
                // returns the trimmed title, one space and RagioneSociale as stored, so "Dott."
                // gives "Dott. " followed by the name.
                if (string.IsNullOrEmpty(titolo))
                {
                    return this.RagioneSociale.Trim();
                }
                return titolo.Trim() + " " + this.RagioneSociale;
            }
        }
        public string IndirizzoCompleto
        {
            get
            {
                var indirizzo = string.IsNullOrEmpty(this.Indirizzo) ? "" : this.Indirizzo;
                // Presso is placed before the street, joined by a space.
                if (!string.IsNullOrEmpty(this.Presso))
                {
                    indirizzo = this.Presso + " " + indirizzo;
                }
                var civico = string.IsNullOrEmpty(this.Civico) ? "" : this.Civico;
                var cap = string.IsNullOrEmpty(this.CAP) ? "" : this.CAP;
                var comune = string.IsNullOrEmpty(this.DescrizioneComune) ? "" : this.DescrizioneComune;
                var provincia = string.IsNullOrEmpty(this.Provincia) ? "" : this.Provincia;
               

                // Separators are kept for empty parts, so a missing Civico leaves two adjacent
                // spaces between street and CAP.
                return indirizzo + " " + civico + " " + cap + " " + comune + " " + provincia;
            }
        }
        public string CampoNoteAltroResponsabile
        {
            get
            {
                //Utile per far capire i dati di altri responsabili che sono di tipo testuale

                var indirizzo = string.IsNullOrEmpty(this.Indirizzo) ? "" : this.Indirizzo;
                var civico = string.IsNullOrEmpty(this.Civico) ? "" : this.Civico;
                var cap = string.IsNullOrEmpty(this.CAP) ? "" : this.CAP;
                var comune = string.IsNullOrEmpty(this.DescrizioneComune) ? "" : this.DescrizioneComune;
                var provincia = string.IsNullOrEmpty(this.Provincia) ? "" : this.Provincia;

                var email = string.IsNullOrEmpty(this.Email) ? "" : this.Email;
                var telefono = string.IsNullOrEmpty(this.Telefono) ? "" : this.Telefono;
                var cellulare = string.IsNullOrEmpty(this.Cellulare) ? "" : this.Cellulare;

                // Joins parts the same way as IndirizzoCompleto, but without Presso and with
                // email, phone and mobile appended; empty parts still leave their spaces.
                return indirizzo + " " + civico + " " + cap + " " + comune + " " + provincia + " "
                    + email + " " + telefono + " " + cellulare;
            }
        }

        public void CopiaDatiDaProfilo(CConfigurazioneProfilo pProfilo)
        {
            // A 16-character cf_piva_amm goes to CodiceFiscale and an 11-character one to
            // PartitaIVA, with the other field set to "". Any other length leaves both empty.
            this.CodiceFiscale = (pProfilo.cf_piva_amm.Length == 16) ? pProfilo.cf_piva_amm : "";
            this.PartitaIVA = (pProfilo.cf_piva_amm.Length==11)? pProfilo.cf_piva_amm : "";
            this.RagioneSociale = pProfilo.ragsoc_amm;
            this.Presso = pProfilo.presso_amm;
            this.Indirizzo = pProfilo.indirizzo_amm;
            this.Civico = pProfilo.civico_amm;
            this.CAP = pProfilo.cap_amm;
            this.CodiceCatastaleComune = pProfilo.codice_istat_comune_amm;
            this.DescrizioneComune = pProfilo.comune_amm;
            this.Localita = pProfilo.localita_amm;
            this.Provincia = pProfilo.provincia_amm;
            // Nazione and Cellulare do not come from the profile: they are reset to "IT" and "" on
            // every copy.
            this.Nazione = "IT";
            this.Email = pProfilo.email_amm;
            this.Telefono = pProfilo.telefono_amm;
            this.Cellulare = "";
        }
    }
}
