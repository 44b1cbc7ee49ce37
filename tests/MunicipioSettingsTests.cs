/*
 * Tests of MunicipioSettings, which looks up one municipality's entry by its code. It returns
 * either a single attribute named by a MunicipioKeyValues member or the whole element as XML text.
 * An unknown code throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Xml;
using Xunit;

namespace SharedUtils.Tests
{
    public class MunicipioSettingsTests
    {
        [Fact]
        public void GetAtributoXmConfig_LeOsValoresDeCadaMunicipio()
        {
            Assert.Equal("São Paulo", MunicipioSettings.GetAtributoXmConfig("3550308", MunicipioKeyValues.municipio));
            Assert.Equal("PAULISTANA", MunicipioSettings.GetAtributoXmConfig("3550308", MunicipioKeyValues.modelo));
            Assert.Equal("PedidoEnvioLoteRPS", MunicipioSettings.GetAtributoXmConfig("3550308", MunicipioKeyValues.tag));
            Assert.Equal("Rio de Janeiro", MunicipioSettings.GetAtributoXmConfig("3304557", MunicipioKeyValues.municipio));
            Assert.Equal("https://homologacao.notacarioca.rio.gov.br/WSNacional/nfse.asmx", MunicipioSettings.GetAtributoXmConfig("3304557", MunicipioKeyValues.urlHomolog));
            // Values come back as strings, flags included.
            Assert.Equal("false", MunicipioSettings.GetAtributoXmConfig("3304557", MunicipioKeyValues.expect100));
            Assert.Throws<KeyNotFoundException>(() => MunicipioSettings.GetAtributoXmConfig("9999999", MunicipioKeyValues.modelo));
        }

        [Fact]
        public void GetElementoMunicipioConfig_DaOElementoComOsValoresDoMunicipio()
        {
            var elemento = MunicipioSettings.GetElementoMunicipioConfig("3106200");
            // The element text ends with a self-closing tag followed by the platform newline.
            Assert.EndsWith("/>" + System.Environment.NewLine, elemento);

            var doc = new XmlDocument();
            doc.LoadXml(elemento);
            Assert.Equal("Municipio", doc.DocumentElement.Name);
            // Eight attributes, one for each MunicipioKeyValues member, and each must equal what
            // GetAtributoXmConfig returns for the same name.
            Assert.Equal(8, doc.DocumentElement.Attributes.Count);
            foreach (MunicipioKeyValues chave in System.Enum.GetValues(typeof(MunicipioKeyValues)))
                Assert.Equal(MunicipioSettings.GetAtributoXmConfig("3106200", chave), doc.DocumentElement.GetAttribute(chave.ToString()));
            Assert.Throws<KeyNotFoundException>(() => MunicipioSettings.GetElementoMunicipioConfig("9999999"));
        }
    }
}
