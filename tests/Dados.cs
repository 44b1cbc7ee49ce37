/*
 * Test helpers: paths under the data folder beside the test assembly, the log4net file the library
 * writes to, and the test certificate loaded with password 1234.
 */
using System.IO;
using System.Linq;
using log4net.Appender;
using System.Security.Cryptography.X509Certificates;

namespace SharedUtils.Tests
{
    /// <summary>Caminhos dos dados de teste e o certificado A1 de teste (senha 1234).</summary>
    static class Dados
    {
        public static string Pasta => Path.GetDirectoryName(typeof(Dados).Assembly.Location);

        public static string Arquivo(string nome) => Path.Combine(Pasta, "data", nome);

        /// <summary>
        /// Single throws unless the repository for the library assembly has exactly one
        /// FileAppender.
        /// </summary>
        public static string ArquivoDoLog => log4net.LogManager.GetRepository(typeof(BaseUtils).Assembly).GetAppenders().OfType<FileAppender>().Single().File;

        public static string Log()
        {
            // FileShare.ReadWrite lets the file be read while the appender still holds it open for
            // writing.
            using (var leitor = new StreamReader(new FileStream(ArquivoDoLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return leitor.ReadToEnd();
        }

        public static X509Certificate2 Certificado()
        {
            CertificadoUtils.SituacaoCertificado status;
            return CertificadoUtils.GetCertificate(Arquivo("valido.pfx"), "1234", false, out status);
        }
    }
}
