/*
 * Holds one municipality's eight settings as a string dictionary keyed by the MunicipioKeyValues
 * names. MunicipioSettings creates these while loading and reads them through GetConfig.
 */
namespace SharedUtils
{
    using System;
    using System.Collections.Generic;

    public class NfseEasyXmlConfig
    {
        private readonly Dictionary<string, string> config = new Dictionary<string, string>();

        /// <summary>
        /// Leaves the dictionary empty, so any later lookup by key on this instance throws
        /// KeyNotFoundException.
        /// </summary>
        public NfseEasyXmlConfig()
        {
        }

        public NfseEasyXmlConfig(string codIbgeKey, string modelo, string classe, string municipio, string urlProd, string urlHomolog, string tag, string expect100)
        {
            // Seven of the values must be non-null, but expect100 is not checked and may be stored
            // as null.
            if (codIbgeKey == null) throw new ArgumentNullException("codIbgeKey");
            if (modelo == null) throw new ArgumentNullException("modelo");
            if (classe == null) throw new ArgumentNullException("classe");
            if (municipio == null) throw new ArgumentNullException("municipio");
            if (urlProd == null) throw new ArgumentNullException("urlProd");
            if (urlHomolog == null) throw new ArgumentNullException("urlHomolog");
            if (tag == null) throw new ArgumentNullException("tag");

            this.config.Add(MunicipioKeyValues.codIbgeKey.ToString(), codIbgeKey);
            this.config.Add(MunicipioKeyValues.modelo.ToString(), modelo);
            this.config.Add(MunicipioKeyValues.classe.ToString(), classe);
            this.config.Add(MunicipioKeyValues.municipio.ToString(), municipio);
            this.config.Add(MunicipioKeyValues.urlProd.ToString(), urlProd);
            this.config.Add(MunicipioKeyValues.urlHomolog.ToString(), urlHomolog);
            this.config.Add(MunicipioKeyValues.tag.ToString(), tag);
            this.config.Add(MunicipioKeyValues.expect100.ToString(), expect100);
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy, so changes made by a caller alter this
        /// configuration for all readers.
        /// </summary>
        public Dictionary<string, string> GetConfig()
        {
            return this.config;
        }
    }
}
