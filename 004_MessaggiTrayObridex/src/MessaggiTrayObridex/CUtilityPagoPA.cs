/*
 * Maps a textual PagoPA state description to eFlussoTelematicoStatoDisposizionePagoPA. The match
 * is case-insensitive and falls back to Non_Definito for any text it does not recognise.
 */
using MessaggiTrayObridex;
using System;

namespace MessaggiTrayObridex
{
    public static class CUtilityPagoPA
    {
        public static eFlussoTelematicoStatoDisposizionePagoPA DescrizioneStatoToEnum(string stato)
        {
            // stato must not be null, because ToLower on null throws. The text is lowercased but
            // not trimmed, so "Pagato" maps to Paid while " pagato" maps to Non_Definito.
            switch (stato.ToLower())
            {
                case "bozza":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Draft;
                case "pubblicato":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Published;
                case "valido":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Valid;
                case "non valido":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Invalid;
                case "pagato":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Paid;
                case "notifica pagamento":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Reported;
                case "riversato a bf":
                    return eFlussoTelematicoStatoDisposizionePagoPA.ReportedBF;
                case "riversato a creditore":
                    return eFlussoTelematicoStatoDisposizionePagoPA.ReportedCreditor;
                case "cancellato":
                    return eFlussoTelematicoStatoDisposizionePagoPA.Deleted;
                case "fondi in riversamento":
                    return eFlussoTelematicoStatoDisposizionePagoPA.TransferPending;
                // Any other text, including an empty string, lands here instead of throwing.
                default:
                    return eFlussoTelematicoStatoDisposizionePagoPA.Non_Definito;
            }
        }


    }
}
