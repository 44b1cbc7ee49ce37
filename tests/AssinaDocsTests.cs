/*
 * Tests of AssinaDocs. Each signing test builds an XML lot in memory and signs it with the test A1
 * certificate from Dados. It then reloads the returned stream into an XmlDocument and checks the
 * Signature by XPath and through VerifyMessage. The hash tests compare against fixed digests of
 * UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Xunit;

namespace SharedUtils.Tests
{
    public class AssinaDocsTests
    {
        const string Ns = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Sample lot in the default namespace: LoteRps carries Id lote1, and each of the two Rps
        /// holds an InfRps with Id rps1 or rps2, which the reference URIs must match.
        /// </summary>
        const string Lote = "<EnviarLoteRpsEnvio xmlns=\"" + Ns + "\"><LoteRps Id=\"lote1\"><NumeroLote>1</NumeroLote><ListaRps>"
            + "<Rps><InfRps Id=\"rps1\"><Numero>1</Numero></InfRps></Rps>"
            + "<Rps><InfRps Id=\"rps2\"><Numero>2</Numero></InfRps></Rps>"
            + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

        static MemoryStream Stream(string xml) => new MemoryStream(Encoding.UTF8.GetBytes(xml));

        static XmlDocument Carrega(MemoryStream ms)
        {
            var doc = new XmlDocument();
            doc.Load(ms);
            return doc;
        }

        /// <summary>
        /// XPath reaches elements in a default namespace only through a prefix, so n maps the lot
        /// namespace and sig maps the XML-DSig namespace.
        /// </summary>
        static XmlNamespaceManager Nomes(XmlDocument doc)
        {
            var nm = new XmlNamespaceManager(doc.NameTable);
            nm.AddNamespace("n", Ns);
            nm.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");
            return nm;
        }

        [Fact]
        public void AssinaLote_AssinaONoPeloIdEAAssinaturaConfere()
        {
            var doc = Carrega(AssinaDocs.AssinaLote(Stream(Lote), "LoteRps", Dados.Certificado()));
            var nm = Nomes(doc);

            // The Signature must be a child of the signed LoteRps, and its reference points to
            // that node's Id with a leading hash.
            var referencia = doc.SelectSingleNode("/n:EnviarLoteRpsEnvio/n:LoteRps/sig:Signature/sig:SignedInfo/sig:Reference/@URI", nm);
            Assert.Equal("#lote1", referencia.Value);
            Assert.NotNull(doc.SelectSingleNode("//sig:X509Certificate", nm));
            Assert.True(new AssinaDocs().VerifyMessage(doc));
        }

        [Fact]
        public void AssinaListaRps_AssinaCadaFilhoDaLista()
        {
            // Signing ListaRps with child name Rps puts one Signature in each Rps, each
            // referencing its own InfRps Id in document order.
            var doc = Carrega(AssinaDocs.AssinaListaRps(Stream(Lote), "ListaRps", "Rps", Dados.Certificado()));
            var nm = Nomes(doc);

            var referencias = doc.SelectNodes("//n:Rps/sig:Signature/sig:SignedInfo/sig:Reference/@URI", nm);
            Assert.Equal(2, referencias.Count);
            Assert.Equal("#rps1", referencias[0].Value);
            Assert.Equal("#rps2", referencias[1].Value);
            Assert.True(new AssinaDocs().VerifyMessage(doc));
        }

        [Fact]
        public void AssinaRps_UsaIdMinusculoOuODocumentoInteiro()
        {
            // A lowercase id attribute is honoured too, giving #r9; with no Id the reference URI
            // is empty, which signs the whole document.
            var comId = Carrega(AssinaDocs.AssinaRps(Stream("<Rps><InfRps id=\"r9\"><Numero>9</Numero></InfRps></Rps>"), "InfRps", Dados.Certificado()));
            Assert.Equal("#r9", comId.SelectSingleNode("//sig:Reference/@URI", Nomes(comId)).Value);
            Assert.True(new AssinaDocs().VerifyMessage(comId));

            var semId = Carrega(AssinaDocs.AssinaRps(Stream("<Rps><Numero>9</Numero></Rps>"), "Rps", Dados.Certificado()));
            Assert.Equal(string.Empty, semId.SelectSingleNode("//sig:Reference/@URI", Nomes(semId)).Value);
            Assert.True(new AssinaDocs().VerifyMessage(semId));
        }

        [Fact]
        public void Assinatura_RecusaCertificadoSemChavePrivada()
        {
            var semChave = new X509Certificate2(Dados.Certificado().RawData);
            // Rebuilding from RawData drops the private key; Assert.Throws needs the exact type,
            // so both signers must throw plain Exception rather than a subclass.
            Assert.Throws<Exception>(() => AssinaDocs.AssinaLote(Stream(Lote), "LoteRps", semChave));
            Assert.Throws<Exception>(() => AssinaDocs.AssinaRps(Stream(Lote), "InfRps", semChave));
        }

        [Fact]
        public void VerifyMessage_FalsoQuandoUmValorAssinadoMudaOuSemAssinatura()
        {
            var doc = Carrega(AssinaDocs.AssinaLote(Stream(Lote), "LoteRps", Dados.Certificado()));
            // NumeroLote lies inside the signed LoteRps, so changing 1 to 2 must break the digest;
            // an unsigned lot must verify as false rather than throw.
            doc.SelectSingleNode("//n:NumeroLote", Nomes(doc)).InnerText = "2";

            Assert.False(new AssinaDocs().VerifyMessage(doc));
            Assert.False(new AssinaDocs().VerifyMessage(Carrega(Stream(Lote))));
        }

        [Fact]
        public void AssinaTextoRSASHA1_ConfereComAChavePublica()
        {
            var cert = Dados.Certificado();
            var rsa = (RSA)cert.PublicKey.Key;

            // The result is Base64 of a PKCS#1 v1.5 SHA-1 RSA signature over the UTF-8 bytes, so
            // the public key alone confirms it.
            var assinatura = Convert.FromBase64String(AssinaDocs.AssinaTextoRSASHA1(cert, "texto"));
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("texto"), assinatura, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            var cancelamento = AssinaDocs.AssinaCancelamentoSmfSP("12345", "42", cert);
            // The cancellation signature comes back as raw bytes over a fixed-width string:
            // inscription 12345 left-padded with zeros to 8 digits, then number 42 padded to 12
            // digits.
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("00012345000000000042"), cancelamento, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void Sha1_HexEBase64DoTextoEmUtf8()
        {
            // AssinaTextoSHA1 yields lowercase hex of the digest of the UTF-8 bytes;
            // HashSha1ToBase64 must give the same 20-byte digest as Base64.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", AssinaDocs.AssinaTextoSHA1("abc"));
            Assert.Equal("666c786e8bca48c4cfbd592b78fba09dc6fc807c", AssinaDocs.AssinaTextoSHA1("São Paulo"));
            Assert.Equal("Zmx4bovKSMTPvVkrePugncb8gHw=", AssinaDocs.HashSha1ToBase64("São Paulo"));
            // 0xC3 0xA3 is the UTF-8 pair for ã, so the bytes must be decoded as UTF-8.
            Assert.Equal("São Paulo", AssinaDocs.UTF8ByteArrayToString(new byte[] { 0x53, 0xC3, 0xA3, 0x6F, 0x20, 0x50, 0x61, 0x75, 0x6C, 0x6F }));
        }
    }
}
