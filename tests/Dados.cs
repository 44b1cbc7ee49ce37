using System.IO;
using System.Security.Cryptography.X509Certificates;
using SharedUtils;

namespace SharedUtils.Tests
{
    /// <summary>Caminhos dos dados de teste e o certificado A1 de teste (senha 1234).</summary>
    static class Dados
    {
        public static string Pasta => Path.GetDirectoryName(typeof(Dados).Assembly.Location);

        public static string Arquivo(string nome) => Path.Combine(Pasta, "data", nome);

        public static X509Certificate2 Certificado()
        {
            CertificadoUtils.SituacaoCertificado status;
            return CertificadoUtils.GetCertificate(Arquivo("valido.pfx"), "1234", false, out status);
        }
    }
}
