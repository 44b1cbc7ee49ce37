/*
 * Holds application settings as plain properties. A few setters normalize their input: blank retry
 * counts become defaults, certain flag-like values for error reporting are replaced by a fixed
 * address, and the web service URL is stored HTML-encoded. ToString, inherited from
 * ClassBaseSettings, lists every public property.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Diagnostics;
using log4net;
using System.Xml.Serialization;
using System.Web;

namespace SharedUtils
{
    public class ClassAppSettings : ClassBaseSettings
    {
        string comunicarErrosSmpt;
        int maxTentativasConsulta;
        int maxTentativasEnvio;
        string wsCep;
        /// <summary>
        /// DebuggerBrowsable Never hides these fields in the debugger's variable windows; the
        /// properties remain visible.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string gravarTipoRetorno;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string ambiente;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string qtdeRpsLote;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string gravarTipoPdf;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int tempoMaximo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int tempoMinimo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int tempoMinimoInicioConsultaLote;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string enviarEmailDocumento;

        public ClassAppSettings() { }

        public string GravarTipoRetorno
        {
            get { return gravarTipoRetorno; }
            set { gravarTipoRetorno = value; }
        }
        public string Ambiente
        {
            get { return ambiente; }
            set { ambiente = value; }
        }
        public string QtdeRpsLote
        {
            get { return qtdeRpsLote; }
            set { qtdeRpsLote = value; }
        }
        public string GravarTipoPdf
        {
            get { return gravarTipoPdf; }
            set { gravarTipoPdf = value; }
        }
        public string ComunicarErrosSmpt
        {
            get { return comunicarErrosSmpt; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // A non-blank value without "@" that contains "ERRO" or "ON", in any case,
                    // becomes a fixed address. For example, "on" or "erro" is replaced, and "NONE"
                    // is replaced too because it contains "ON". A value containing "@" is stored
                    // unchanged.
                    if (!value.Contains("@") && (value.ToUpper().Contains("ERRO") || value.ToUpper().Contains("ON")))
                        value = "alertas@empresa.example";
                }
                comunicarErrosSmpt = value;
            }
        }
        public int TempoMaximo
        {
            get { return tempoMaximo; }
            set { tempoMaximo = value; }
        }
        public int TempoMinimo
        {
            get { return tempoMinimo; }
            set { tempoMinimo = value; }
        }

        public int MaxTentativasEnvio
        {
            get { return maxTentativasEnvio; }
            set
            {
                // Zero means unset and becomes 100. Negative values are stored as given.
                if (value == 0)
                    value = 100;
                maxTentativasEnvio = value;
            }
        }
        public int MaxTentativasConsulta
        {
            get { return maxTentativasConsulta; }
            set
            {
                // Same rule as MaxTentativasEnvio: zero becomes 100.
                if (value == 0)
                    value = 100;
                maxTentativasConsulta = value;
            }
        }

        public string WsZipCode
        {
            get
            {
                // The value is stored HTML-encoded and decoded on read, so "a&b" is held as
                // "a&amp;b" and returned as "a&b".
                return HttpUtility.HtmlDecode(wsCep);
            }
            set
            {
                wsCep = HttpUtility.HtmlEncode(value);
            }
        }

        public int TempoMinimoInicioConsultaLote
        {
            get { return tempoMinimoInicioConsultaLote; }
            set { tempoMinimoInicioConsultaLote = value; }
        }

        public string EnviarEmailDocumento
        {
            get { return enviarEmailDocumento; }
            set { enviarEmailDocumento = value; }
        }
    }
}
