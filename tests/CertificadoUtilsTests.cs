/*
 * Tests of CertificadoUtils.GetCertificate, which takes a PFX path, a Base64 PFX blob or a
 * thumbprint, plus a password. It reports an out SituacaoCertificado status and returns null on
 * failure. Files come from the data folder through Dados. The thumbprint test adds the test
 * certificate to a real store and removes it afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;
using static SharedUtils.CertificadoUtils;

namespace SharedUtils.Tests
{
    public class CertificadoUtilsTests
    {
        [Fact]
        public void GetCertificate_CarregaDoArquivoEDoBase64ComAChavePrivada()
        {
            SituacaoCertificado status;
            var cert = GetCertificate(Dados.Arquivo("valido.pfx"), "1234", false, out status);
            Assert.Equal(SituacaoCertificado.Sucesso, status);
            Assert.True(cert.HasPrivateKey);
            Assert.Equal("Sucesso na carga do certificado.", status.GetDescriptionValue());

            // The whole PFX as Base64 must load the same certificate, private key included.
            var blob = Convert.ToBase64String(File.ReadAllBytes(Dados.Arquivo("valido.pfx")));
            // The log length is taken first so that only text written by the following calls is
            // searched for the blob.
            var antes = Dados.Log().Length;
            var doBlob = GetCertificate(blob, "1234", false, out status);
            Assert.Equal(SituacaoCertificado.Sucesso, status);
            Assert.Equal(cert.Thumbprint, doBlob.Thumbprint);
            Assert.True(doBlob.HasPrivateKey);
            // A wrong password on the blob gives null.
            Assert.Null(GetCertificate(blob, "errada", false, out status));
            // The first 100 characters of the blob must not appear in anything logged since the
            // length was taken.
            Assert.DoesNotContain(blob.Substring(0, 100), Dados.Log().Substring(antes));
        }

        [Theory]
        [InlineData(StoreLocation.CurrentUser)]
        [InlineData(StoreLocation.LocalMachine)]
        public void GetCertificate_AchaPeloThumbprintNoRepositorio(StoreLocation local)
        {
            var cert = Dados.Certificado();
            // Sob o Mono o repositório do usuário só existe depois do primeiro certificado: a busca
            // na máquina corre como numa máquina nova.
            var doUsuario = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "MY");
            if (local == StoreLocation.LocalMachine && Directory.Exists(doUsuario) && Directory.GetFiles(doUsuario).Length == 0)
                Directory.Delete(doUsuario);
            var store = new X509Store("MY", local);
            store.Open(OpenFlags.ReadWrite);
            // The store is opened for writing, and the certificate is removed in finally so that a
            // failing assertion leaves no entry behind.
            store.Add(cert);
            try
            {
                SituacaoCertificado status;
                // The thumbprint is lowercased, with a leading space and a trailing left-to-right
                // mark, so the lookup must ignore case, whitespace and that invisible character;
                // no password is given.
                var achado = GetCertificate(" " + cert.Thumbprint.ToLower() + "\u200E", null, false, out status);
                Assert.Equal(SituacaoCertificado.Sucesso, status);
                Assert.Equal(cert.Thumbprint, achado.Thumbprint);
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void GetCertificate_StatusDeErroESuasDescricoes()
        {
            SituacaoCertificado status;
            // Whitespace only, a wrong password, and 120 letters that are neither an existing file
            // nor a PFX all yield null with CertificadoNulo.
            Assert.Null(GetCertificate("  ", "1234", false, out status));
            Assert.Equal(SituacaoCertificado.CertificadoNulo, status);
            Assert.Equal("Certificado nulo ou inexistente.", status.GetDescriptionValue());

            Assert.Null(GetCertificate(Dados.Arquivo("valido.pfx"), "errada", false, out status));
            Assert.Equal(SituacaoCertificado.CertificadoNulo, status);

            Assert.Null(GetCertificate(new string('A', 120), "1234", false, out status));
            Assert.Equal(SituacaoCertificado.CertificadoNulo, status);

            // With the third argument true, an expired certificate is still returned, and the
            // status reports it as expired.
            Assert.NotNull(GetCertificate(Dados.Arquivo("expirado.pfx"), "1234", true, out status));
            Assert.Equal(SituacaoCertificado.CertificadoExpirado, status);
            Assert.Equal("Certificado expirado. Atualize o mesmo.", status.GetDescriptionValue());
        }
    }
}
