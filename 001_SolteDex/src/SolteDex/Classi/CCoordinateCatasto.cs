/*
 * Holds one set of cadastral coordinates as five optional text parts plus an integer `interno`. It
 * can build a grouping key, a readable description and an emptiness check. Equality and hashing
 * compare the five text parts ignoring letter case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteDex.Classi
{
    public class CCoordinateCatasto
    {
        public string? sezione { get; set; }
        public string? foglio { get; set; }
        public string? particella { get; set; }
        public string? est_particella { get; set; }

        public string? sub { get; set; }

        //---------------------------------------------------------------------
        // key per distinguere le coordinate per gruppo
        //---------------------------------------------------------------------
        public string? ChiaveUnivoca
        {
            get
            {
                // The key trims and upper-cases four parts, leaves out `sub` and `interno`, and
                // turns null parts into empty text. For example, sezione " a", foglio "12" and the
                // rest null give "A|12||". Coordinates that differ only in `sub` therefore share a
                // key.
                return sezione?.Trim().ToUpperInvariant() + "|"
                     + foglio?.Trim().ToUpperInvariant() + "|"
                     + particella?.Trim().ToUpperInvariant() + "|"
                     + est_particella?.Trim().ToUpperInvariant();
            }
        }

        public int interno { get; set; }

        public string Descrizione => ToString();


        /// <summary>
        /// Uses IsNullOrEmpty, so whitespace-only parts count as filled here, though ToString skips
        /// them. `interno` is not checked.
        /// </summary>
        public bool Vuote => String.IsNullOrEmpty(this.sezione) && String.IsNullOrEmpty(this.foglio) && String.IsNullOrEmpty(this.particella) && String.IsNullOrEmpty(this.est_particella) && String.IsNullOrEmpty(this.sub);

        public override string ToString()
        {
            var parti = new List<string>();

            if (!string.IsNullOrWhiteSpace(sezione))
                parti.Add("Sez: " + sezione);

            if (!string.IsNullOrWhiteSpace(foglio))
                parti.Add("Foglio: " + foglio);

            if (!string.IsNullOrWhiteSpace(particella))
                parti.Add("Particella: " + particella);

            if (!string.IsNullOrWhiteSpace(est_particella))
                parti.Add("Est: " + est_particella);

            if (!string.IsNullOrWhiteSpace(sub))
                parti.Add("Sub: " + sub);

            // Foglio "3" and sub "2", with the rest blank, give "Foglio: 3 - Sub: 2". If every
            // part is blank, the result is an empty string.
            return string.Join(" - ", parti);
        }

        public override bool Equals(object obj)
        {
            if (obj is CCoordinateCatasto other)
            {
                // Values are compared without trimming, so " 12" and "12" differ. `interno` is
                // ignored. Null matches only null.
                return string.Equals(sezione, other.sezione, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(foglio, other.foglio, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(particella, other.particella, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(est_particella, other.est_particella, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(sub, other.sub, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Lets the multiply-add wrap on overflow instead of throwing.
            unchecked
            {
                int hash = 17;
                // Lower-casing each part makes values that differ only in case hash alike,
                // matching Equals. A null part adds 0.
                hash = hash * 23 + (sezione?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (foglio?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (particella?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (est_particella?.ToLowerInvariant().GetHashCode() ?? 0);
                hash = hash * 23 + (sub?.ToLowerInvariant().GetHashCode() ?? 0);
                return hash;
            }
        }

    }
}
