using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Diagnostics;
using System.IO;
using log4net;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using System.Web;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Security.Permissions;

namespace SharedUtils
{
    public class CertificadoUtils : BaseUtils
    {
        /// <summary>
        /// Situacao/Status da carga do certificado
        /// </summary>
        public enum SituacaoCertificado
        {
            [Description("Sucesso na carga do certificado.")]
            Sucesso = 0,
            [Description("Certificado nulo ou inexistente.")]
            CertificadoNulo = 1,
            [Description("Certificado expirado. Atualize o mesmo.")]
            CertificadoExpirado = 2,
            [Description("Certificado não contém a cadeia completa.")]
            CertificadoCadeiaIncompleta = 3,
        }

        /// <summary>
        /// Recebe o nome do arquivo e senha do certificado para retornar o objeto X509Certificate2
        /// </summary>
        /// <param name="certFileName">Nome do arquivo do certificado</param>
        /// <param name="senha">Senha do certificado</param>
        /// <returns></returns>
        static X509Certificate2 AbreCertificado(string certFileName, string senha, bool x509KeyStorageFlags)
        {
            X509Certificate2 cert = null;

            try
            {
                if (x509KeyStorageFlags)
                {
                    Log.Info("Linha: cert =  new X509Certificate2(cert, senha, X509KeyStorageFlags.MachineKeySet);");
                    cert = new X509Certificate2(certFileName, senha, X509KeyStorageFlags.MachineKeySet);
                }
                else
                {
                    Log.Info($"Linha: cert = new X509Certificate2(cert, senha, x509KeyStorageFlags: {x509KeyStorageFlags});");
                    cert = new X509Certificate2(certFileName, senha);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0}Ao tentar carregar o certificado houve a exceção:", Environment.NewLine);
                msg += MessageUtils.ExtractMessageAndStackTrace(ex);
                Log.Fatal(msg, ex);
                return null;
            }
            return cert;
        }
        /// <summary>
        /// Método de leitura do certificado digital do tipo A1.
        /// O certificado pode ser carregado a partir do arquivo ou
        /// de uma string obtida no registro.
        /// </summary>
        /// <param name="certFileNameOrThumbPrintOrBase64">Nome do arquivo ou thumbpring ou blob.</param>
        /// <param name="senha">Senha de acesso ao arquivo do certificado.</param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificate(
            string certFileNameOrThumbPrintOrBase64,
            string senha,
            bool x509KeyStorageFlags,
            out SituacaoCertificado status)
        {
            using (ThreadContext.Stacks["BASE"].Push("GetCertificate"))
            {
                X509Certificate2 cert;

                //verifica se o certificado passado é nulo
                //nulo retorna Status como certificado Nulo.
                if (string.IsNullOrWhiteSpace(certFileNameOrThumbPrintOrBase64))
                {
                    string msg = string.Format("Certificado testado: {0}", certFileNameOrThumbPrintOrBase64);
                    Log.Debug(msg);
                    status = SituacaoCertificado.CertificadoNulo;
                    return null;
                }

                if (File.Exists(certFileNameOrThumbPrintOrBase64))
                {
                    Log.Debug(String.Format("Carregando certificado.: {0}", certFileNameOrThumbPrintOrBase64));

                    if (x509KeyStorageFlags)
                        cert = AbreCertificado(certFileNameOrThumbPrintOrBase64, senha, true);
                    else
                    {
                        Log.Fatal("***** Veja se você não inverteu as campos máquina e usuário NO RETORNO *****");
                        cert = AbreCertificado(certFileNameOrThumbPrintOrBase64, senha, false);
                    }

                }
                else if (certFileNameOrThumbPrintOrBase64.Length < 100) //é o conteúdo thumbPrint
                {
                    //Remove weird chars.
                    certFileNameOrThumbPrintOrBase64 = certFileNameOrThumbPrintOrBase64.Replace("\u200E", string.Empty).Trim();
                    Log.Debug(string.Format("Carregando certificado por Thumbprint.: {0}", certFileNameOrThumbPrintOrBase64));

                    cert = AbreCertificadoPorThumbPrint(certFileNameOrThumbPrintOrBase64);
                }
                else //é o conteúdo em base64. Consegue carregar a própria chave privada.
                {
                    Log.Debug("Carregando certificado por Blob.");
                    cert = AbreCertificadoBase(certFileNameOrThumbPrintOrBase64, senha, x509KeyStorageFlags);
                }

                if (cert != null)
                {
                    Log.Debug(String.Format("Certificado carregado {0}, valido até {1}.",
                        cert.SubjectName.Name, cert.NotAfter.ToLocalTime()));
                }
                else
                {
                    // Logs the path or thumbprint but never the blob contents.
                    string msg = string.Format("Certificado testado: {0}", File.Exists(certFileNameOrThumbPrintOrBase64) || certFileNameOrThumbPrintOrBase64.Length < 100 ? certFileNameOrThumbPrintOrBase64 : "Blob");
                    Log.Debug(msg);
                }
                status = VerificaSituacao(cert);
                return cert;
            }
        }
        /// <summary>
        /// Recebe o truemprint e procura nas locations 
        /// </summary>
        /// <param name="thumbPrint"></param>
        /// <returns></returns>
        private static X509Certificate2 AbreCertificadoPorThumbPrint(string thumbPrint)
        {
            // Normalized for the store search, e.g. " ab cd " becomes "ABCD".
            thumbPrint = System.Text.RegularExpressions.Regex.Replace(thumbPrint.ToUpper().Trim(), @"\s+", string.Empty);

            return AbreCertificadoPorThumbPrint(StoreLocation.CurrentUser, thumbPrint)
                ?? AbreCertificadoPorThumbPrint(StoreLocation.LocalMachine, thumbPrint);
        }
        /// <summary>
        /// Recebe uma Location e o thumpbrint para retoranr o certificado de acordo.
        /// </summary>
        /// <param name="storeLocation"></param>
        /// <param name="thumbPrint"></param>
        /// <returns></returns>
        private static X509Certificate2 AbreCertificadoPorThumbPrint(StoreLocation storeLocation, string thumbPrint)
        {
            using (ThreadContext.Stacks["BASE"].Push("AbreCertificadoPorThumbPrint"))
            {

                Log.Debug("Buscando certificado no repositório  => " + thumbPrint + ".");
                X509Store store = new X509Store("MY", storeLocation);

                X509Certificate2 cert = null;

                try
                {
                    store.Open(OpenFlags.ReadOnly);

                    // validOnly is false, so expired or untrusted certificates are still returned.
                    // Validity dates are checked later by VerificaSituacao.
                    X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, false);
                    X509Certificate2Enumerator enumerator = certs.GetEnumerator();
                    // If several certificates match, the last one enumerated is kept.
                    while (enumerator.MoveNext())
                    {
                        cert = enumerator.Current;
                    }
                    if (cert != null)
                    {
                        Log.Info("Certificado selecionado a partir de x509Name=CurrentUser@MY: " + cert.Thumbprint);
                        Log.Info(cert.SubjectName.Name);
                    }
                }
                finally
                {
                    // Closed in finally so the store is released even when Open or Find throws.
                    store.Close();
                }

                return cert;
            }
        }

        private static bool IsValidBase64(string st)
        {
            // Quick char validation.
            if ((st.Replace("\u200E", string.Empty).Length % 4) != 0)
            {
                return false;
            }

            try
            {
                Convert.FromBase64String(st);
                return true;
            }
            catch (Exception)
            {
                Log.Error("Falha ao decodificar a strig em base 64.");
                return false;
            }
        }

        /// <summary>
        /// Verifica se o certificado está com a data com o status válido.
        /// </summary>
        /// <param name="cert">Objeto com o certificado</param>
        /// <returns></returns>
        private static SituacaoCertificado VerificaSituacao(X509Certificate2 cert)
        {
            if (cert == null)
            {
                Log.Error("Certificado sendo verificado é NULO.");
                return SituacaoCertificado.CertificadoNulo;
            }
            else
                if (DateTime.Now > cert.NotAfter || DateTime.Now < cert.NotBefore)
            {
                Log.Error("Certificado expirado.");
                return SituacaoCertificado.CertificadoExpirado;
            }
            return SituacaoCertificado.Sucesso;
        }
        /// <summary>
        /// Cria um certificado X509 a partir de dados recebidos em um array de bytes
        /// este certificado precisa conter a chave privada.
        /// </summary>
        /// <param name="base64String">base 64 string do certificado</param>
        /// <param name="senha"></param>
        /// <param name="x509KeyStorageFlags"></param>
        /// <returns></returns>
        private static X509Certificate2 AbreCertificadoBase(string base64String, string senha, bool x509KeyStorageFlags)
        {
            X509Certificate2 cert = null;
            try
            {
                byte[] binarioCert = Convert.FromBase64String(base64String);
                if (!x509KeyStorageFlags)
                    cert = new X509Certificate2(binarioCert, senha);
                else
                    cert = new X509Certificate2(binarioCert, senha, X509KeyStorageFlags.MachineKeySet);
                return cert;
            }
            catch (Exception ex)
            {
                string msg = $"{Environment.NewLine}Ao tentar carregar o certificado houve a exceção:";
                msg += MessageUtils.ExtractMessageAndStackTrace(ex);
                Log.Fatal(msg, ex);
                return null;
            }
            finally
            {
                Log.Debug("Certificado carregado a partir do repositório (Chave privada incluida).");
            }
        }
    }
}
