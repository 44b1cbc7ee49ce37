/*
 * Loads municipality settings from MunicipioSettings.xml once, in a static constructor, into a
 * dictionary keyed by the codIbgeKey attribute. The two getters then read from that dictionary:
 * one returns a single attribute value and the other rebuilds an XML element line. Any load
 * failure is logged as fatal and rethrown. Because it is thrown from a type initializer, every
 * later use of the class fails with TypeInitializationException.
 */
namespace SharedUtils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Web.Hosting;
    using System.Xml;

    public class MunicipioSettings : BaseUtils
    {
        /// <summary>
        /// Maps a municipality code to its eight settings. It is filled only by the static
        /// constructor and is internal, so other code in the assembly can also read or change it.
        /// </summary>
        internal static Dictionary<string, NfseEasyXmlConfig> configByMunicipio = null;

        static MunicipioSettings()
        {
            configByMunicipio = new Dictionary<string, NfseEasyXmlConfig>();

            using (log4net.ThreadContext.Stacks["NDC"].Push("COLLECT_MUNICIPIOS"))
            {
                try
                {
                    string configPath;

                    // Under ASP.NET hosting the file is read from the application's base
                    // directory; otherwise it is read from the folder of this assembly.
                    if (HostingEnvironment.IsHosted)
                        configPath = AppDomain.CurrentDomain.BaseDirectory;
                    else
                        configPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    if (configPath == null)
                        throw new Exception("Aponta para o caminho da aplicacao caminho vazio");

                    var xmldoc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the document are
                    // not fetched.
                    xmldoc.XmlResolver = null;

                    var fullnameConfig = Path.Combine(configPath, "MunicipioSettings.xml");

                    Log.Debug(string.Format("MUNICIPIOS DOCUMENTO De: {0}", fullnameConfig));
                    xmldoc.Load(fullnameConfig);
                    var nodes = xmldoc.SelectNodes("//Municipio");

                    if (nodes != null)
                    {
                        Log.Debug("MUNICIPIOS carregar do documento");
                        foreach (XmlNode childNode in nodes)
                        {
                            Log.Debug(string.Format("MUNICIPIOS Carregado: {0} codigo: {1}, classe: {2}, modelo: {3}",
                                childNode.Attributes[MunicipioKeyValues.municipio.ToString()].Value,
                                childNode.Attributes[MunicipioKeyValues.codIbgeKey.ToString()].Value,
                                    childNode.Attributes[MunicipioKeyValues.classe.ToString()].Value,
                                    childNode.Attributes[MunicipioKeyValues.modelo.ToString()].Value));

                            // The dictionary key is the raw attribute text while the stored code
                            // is trimmed, so a code written with spaces is found only by the
                            // spaced string. A repeated code makes Add throw, and a missing
                            // attribute throws NullReferenceException at .Value; either one aborts
                            // the whole load.
                            configByMunicipio.Add(childNode.Attributes[MunicipioKeyValues.codIbgeKey.ToString()].Value,
                                        new NfseEasyXmlConfig(childNode.Attributes[MunicipioKeyValues.codIbgeKey.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.modelo.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.classe.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.municipio.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.urlProd.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.urlHomolog.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.tag.ToString()].Value.Trim(),
                                        childNode.Attributes[MunicipioKeyValues.expect100.ToString()].Value.Trim()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the chain of messages is gathered; the full exception still goes to the
                    // fatal log entry before it is rethrown.
                    var msg = MessageUtils.ExtractMessageAndStackTrace(ex);
                    Log.Fatal(msg, ex);
                    throw;
                }
            }
        }

        public static string GetElementoMunicipioConfig(string codIbgeMunicipio)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("ELEMENT"))
            {
                var sb = new StringBuilder();
                
                // Each of the eight values goes under its MunicipioKeyValues name, in the form
                // MunicipioSettings.xml holds it. An unknown code throws KeyNotFoundException.
                sb.Append(string.Format("<Municipio codIbgeKey=\"{0}\" modelo=\"{1}\" classe=\"{2}\" municipio=\"{3}\" urlProd=\"{4}\" urlHomolog=\"{5}\" tag=\"{6}\" expect100=\"{7}\" />{8}",
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.codIbgeKey.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.modelo.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.classe.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.municipio.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.urlProd.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.urlHomolog.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.tag.ToString()],
                configByMunicipio[codIbgeMunicipio].GetConfig()[MunicipioKeyValues.expect100.ToString()],
                Environment.NewLine));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Looks up one setting by its enum name. An unknown municipality code throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetAtributoXmConfig(string codIbgeMunicipio, MunicipioKeyValues value)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("ELEMENT"))
            {
                return configByMunicipio[codIbgeMunicipio].GetConfig()[value.ToString()];
            }
        }
    }
}
