<?xml version="1.0" encoding="UTF-8"?>
<!--
  View of a FatturaPA invoice (ordinary invoice, version 1.2) as a plain HTML page, used by
  CConvertitoreFileFattura.ConvertXMLtoPdf before wkhtmltopdf makes the PDF. The root element is
  in the FatturaPA namespace, its children in no namespace: they are matched by name.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=UTF-8"/>
        <title>Fattura elettronica</title>
        <style type="text/css">
          body { font-family: sans-serif; font-size: 11px; }
          h1 { font-size: 16px; } h2 { font-size: 13px; margin-top: 14px; }
          table { border-collapse: collapse; width: 100%; }
          th, td { border: 1px solid #999; padding: 3px; text-align: left; vertical-align: top; font-size: 11px; }
          td.n { text-align: right; }
        </style>
      </head>
      <body>
        <h1>Fattura elettronica <xsl:value-of select="*/@versione"/></h1>
        <xsl:apply-templates select="*/FatturaElettronicaHeader"/>
        <xsl:apply-templates select="*/FatturaElettronicaBody"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="FatturaElettronicaHeader">
    <h2>Dati di trasmissione</h2>
    <table>
      <tr><th>Trasmittente</th><th>Progressivo invio</th><th>Formato</th><th>Codice destinatario</th><th>PEC destinatario</th></tr>
      <tr>
        <td><xsl:value-of select="DatiTrasmissione/IdTrasmittente/IdPaese"/><xsl:value-of select="DatiTrasmissione/IdTrasmittente/IdCodice"/></td>
        <td><xsl:value-of select="DatiTrasmissione/ProgressivoInvio"/></td>
        <td><xsl:value-of select="DatiTrasmissione/FormatoTrasmissione"/></td>
        <td><xsl:value-of select="DatiTrasmissione/CodiceDestinatario"/></td>
        <td><xsl:value-of select="DatiTrasmissione/PECDestinatario"/></td>
      </tr>
    </table>
    <table>
      <tr><th>Cedente / prestatore</th><th>Cessionario / committente</th></tr>
      <tr>
        <td><xsl:apply-templates select="CedentePrestatore"/></td>
        <td><xsl:apply-templates select="CessionarioCommittente"/></td>
      </tr>
    </table>
  </xsl:template>

  <xsl:template match="CedentePrestatore | CessionarioCommittente">
    <b>
      <xsl:value-of select="DatiAnagrafici/Anagrafica/Denominazione"/>
      <xsl:value-of select="DatiAnagrafici/Anagrafica/Nome"/><xsl:text> </xsl:text><xsl:value-of select="DatiAnagrafici/Anagrafica/Cognome"/>
    </b><br/>
    <xsl:if test="DatiAnagrafici/IdFiscaleIVA">Partita IVA: <xsl:value-of select="DatiAnagrafici/IdFiscaleIVA/IdPaese"/><xsl:value-of select="DatiAnagrafici/IdFiscaleIVA/IdCodice"/><br/></xsl:if>
    <xsl:if test="DatiAnagrafici/CodiceFiscale">Codice fiscale: <xsl:value-of select="DatiAnagrafici/CodiceFiscale"/><br/></xsl:if>
    <xsl:if test="DatiAnagrafici/RegimeFiscale">Regime fiscale: <xsl:value-of select="DatiAnagrafici/RegimeFiscale"/><br/></xsl:if>
    <xsl:for-each select="Sede">
      <xsl:value-of select="Indirizzo"/><xsl:text> </xsl:text><xsl:value-of select="NumeroCivico"/> -
      <xsl:value-of select="CAP"/><xsl:text> </xsl:text><xsl:value-of select="Comune"/><xsl:text> </xsl:text><xsl:value-of select="Provincia"/><xsl:text> </xsl:text><xsl:value-of select="Nazione"/>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="FatturaElettronicaBody">
    <xsl:for-each select="DatiGenerali/DatiGeneraliDocumento">
      <h2>Documento</h2>
      <table>
        <tr><th>Tipo documento</th><th>Numero</th><th>Data</th><th>Divisa</th><th>Importo totale</th></tr>
        <tr>
          <td><xsl:value-of select="TipoDocumento"/></td>
          <td><xsl:value-of select="Numero"/></td>
          <td><xsl:value-of select="Data"/></td>
          <td><xsl:value-of select="Divisa"/></td>
          <td class="n"><xsl:value-of select="ImportoTotaleDocumento"/></td>
        </tr>
      </table>
      <xsl:for-each select="Causale"><p>Causale: <xsl:value-of select="."/></p></xsl:for-each>
    </xsl:for-each>

    <xsl:if test="DatiBeniServizi/DettaglioLinee">
      <h2>Dettaglio</h2>
      <table>
        <tr><th>N.</th><th>Descrizione</th><th>Quantità</th><th>Prezzo unitario</th><th>Prezzo totale</th><th>IVA %</th></tr>
        <xsl:for-each select="DatiBeniServizi/DettaglioLinee">
          <tr>
            <td><xsl:value-of select="NumeroLinea"/></td>
            <td><xsl:value-of select="Descrizione"/></td>
            <td class="n"><xsl:value-of select="Quantita"/></td>
            <td class="n"><xsl:value-of select="PrezzoUnitario"/></td>
            <td class="n"><xsl:value-of select="PrezzoTotale"/></td>
            <td class="n"><xsl:value-of select="AliquotaIVA"/></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>

    <h2>Riepilogo IVA</h2>
    <table>
      <tr><th>Aliquota IVA</th><th>Natura</th><th>Imponibile</th><th>Imposta</th><th>Esigibilità</th></tr>
      <xsl:for-each select="DatiBeniServizi/DatiRiepilogo">
        <tr>
          <td class="n"><xsl:value-of select="AliquotaIVA"/></td>
          <td><xsl:value-of select="Natura"/></td>
          <td class="n"><xsl:value-of select="ImponibileImporto"/></td>
          <td class="n"><xsl:value-of select="Imposta"/></td>
          <td><xsl:value-of select="EsigibilitaIVA"/></td>
        </tr>
      </xsl:for-each>
    </table>

    <xsl:if test="DatiPagamento">
      <h2>Pagamento</h2>
      <table>
        <tr><th>Condizioni</th><th>Modalità</th><th>Scadenza</th><th>Importo</th><th>IBAN</th></tr>
        <xsl:for-each select="DatiPagamento/DettaglioPagamento">
          <tr>
            <td><xsl:value-of select="../CondizioniPagamento"/></td>
            <td><xsl:value-of select="ModalitaPagamento"/></td>
            <td><xsl:value-of select="DataScadenzaPagamento"/></td>
            <td class="n"><xsl:value-of select="ImportoPagamento"/></td>
            <td><xsl:value-of select="IBAN"/></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>

    <xsl:if test="Allegati">
      <h2>Allegati</h2>
      <ul>
        <xsl:for-each select="Allegati">
          <li><xsl:value-of select="NomeAttachment"/><xsl:if test="DescrizioneAttachment"> - <xsl:value-of select="DescrizioneAttachment"/></xsl:if></li>
        </xsl:for-each>
      </ul>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
