/*
 * Tests of small helpers: the ABXmlUtils encoding round trip, the ClassAppSettings value rules and
 * ToString, and the joining of exception messages.
 */
using System;
using Xunit;

namespace SharedUtils.Tests
{
    public class UtilitariosTests
    {
        [Fact]
        public void ABXml_CodificaEDecodificaDeVolta()
        {
            // Text with markup characters and an accent must encode to something different and
            // decode back unchanged.
            var codificado = ABXmlUtils.AXml("Prestador & Cia <São Paulo>");
            Assert.NotEqual("Prestador & Cia <São Paulo>", codificado);
            Assert.Equal("Prestador & Cia <São Paulo>", ABXmlUtils.DecodeText(codificado));
            Assert.Equal(string.Empty, ABXmlUtils.AXml(string.Empty));
            // Empty input stays empty, and text that cannot be decoded returns empty instead of
            // throwing.
            Assert.Equal(string.Empty, ABXmlUtils.DecodeText("não é base64"));
        }

        [Fact]
        public void ClassAppSettings_RegrasDosValoresEToString()
        {
            var settings = new ClassAppSettings { ComunicarErrosSmpt = "on", WsZipCode = "http://cep.example/ws?a=1&b=<2>", Ambiente = "2" };
            // The value on is replaced by a fixed alert address, while a real address and a URL
            // containing & and < are kept as given.
            Assert.Equal("alertas@empresa.example", settings.ComunicarErrosSmpt);
            Assert.Equal("http://cep.example/ws?a=1&b=<2>", settings.WsZipCode);

            settings.ComunicarErrosSmpt = "contato@empresa.example";
            Assert.Equal("contato@empresa.example", settings.ComunicarErrosSmpt);

            var texto = settings.ToString();
            Assert.Contains("Ambiente: 2" + Environment.NewLine, texto);
            // ToString writes one Name: value line per setting, with NULL for a setting never set.
            Assert.Contains("GravarTipoPdf: NULL", texto);
            Assert.Contains("WsZipCode: http://cep.example/ws?a=1&b=<2>", texto);
        }

        [Fact]
        public void ExtractMessageAndStackTrace_JuntaAsMensagensParaHtml()
        {
            var ex = new Exception("fora", new InvalidOperationException("meio", new ArgumentException("dentro")));
            // Messages are joined from the outer exception to the inner one with <br />; for these
            // unthrown exceptions nothing else appears.
            Assert.Equal("fora<br />meio<br />dentro", MessageUtils.ExtractMessageAndStackTrace(ex));
        }
    }
}
