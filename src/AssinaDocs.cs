/*
 * Produces XML-DSig enveloped signatures and RSA/SHA-1 text signatures with an X509 certificate.
 * AssinaLote, AssinaRps and AssinaListaRps load a stream, pick the target elements and pass each
 * element's OuterXml to SignDoc. SignDoc signs a standalone copy of that element and returns the
 * Signature element. The caller imports that element and appends it inside the original node, then
 * writes the whole document to a new stream rewound to position 0. GetId chooses the reference
 * URI, and VerifyMessage checks the last Signature found in a document.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Diagnostics;
using System.Text;
using System.IO;
using log4net;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;


namespace SharedUtils
{
    public class AssinaDocs : BaseUtils
    {
        public static MemoryStream AssinaLote(MemoryStream ms, string node, X509Certificate2 cert)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaLote"))
            {
                // The check happens before any XML is loaded, so a certificate without a private
                // key fails fast with a plain Exception.
                if (!cert.HasPrivateKey)
                {
                    Log.Fatal("Certificado não contém a chave privada.");
                    throw new Exception("Certificado não contém a chave privada.");
                }

                Log.Debug("Assinando o lote.");
                XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
                doc.Load(ms);
                // Only the node returned by XmlUtils.FindXmlNode is signed, and the signature is
                // computed over a serialized copy of it rather than over doc itself.
                XmlNode loteNode = XmlUtils.FindXmlNode(doc, node);

                // assina os rpss
                MemoryStream msfromXml = new MemoryStream(ConvertUtils.StringToUTF8ByteArray(loteNode.OuterXml));
                XmlNode sig = SignDoc(msfromXml, cert);
                XmlNode docSig = doc.ImportNode(sig, true);
                // Appending the imported Signature as the node's last child matches the enveloped
                // transform, which removes that Signature again when the digest is checked.
                loteNode.AppendChild(docSig);

                // Output goes to a fresh stream, and Position is reset to 0 so the caller can read
                // it directly.
                MemoryStream msget = new MemoryStream();
                XmlTextWriter tw = new XmlTextWriter(msget, Encoding.UTF8);
                doc.WriteTo(tw);
                tw.Flush();
                msget.Position = 0;

                Log.Debug(string.Format("XML depois da assinatura:{0}{0}{1}", Environment.NewLine, cert.SubjectName.Format(true)));
                Log.Debug(string.Format("XML depois da assinatura, tamanho:  {0}", msget.Length));
                return msget;
            }
        }
        /// <summary>
        /// Same flow as AssinaLote: sign a copy of the named node, then append the Signature inside
        /// it.
        /// </summary>
        public static MemoryStream AssinaRps(MemoryStream ms, string node, X509Certificate2 cert)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaLote"))
            {
                if (!cert.HasPrivateKey)
                {
                    Log.Fatal("Certificado não contém a chave privada.");
                    throw new Exception("Certificado não contém a chave privada.");
                }

                Log.Debug("Assinando o RPS.");
                XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
                doc.Load(ms);
                XmlNode rpsNode = XmlUtils.FindXmlNode(doc, node);

                // assina os rpss
                MemoryStream msfromXml = new MemoryStream(ConvertUtils.StringToUTF8ByteArray(rpsNode.OuterXml));
                XmlNode sig = SignDoc(msfromXml, cert);
                XmlNode docSig = doc.ImportNode(sig, true);
                rpsNode.AppendChild(docSig);

                MemoryStream msget = new MemoryStream();
                XmlTextWriter tw = new XmlTextWriter(msget, Encoding.UTF8);
                doc.WriteTo(tw);
                tw.Flush();
                msget.Position = 0;

                Log.Debug(string.Format("XML depois da assinatura:{0}{0}{1}", Environment.NewLine, cert.SubjectName.Format(true)));
                Log.Debug(string.Format("XML depois da assinatura, tamanho:  {0}", msget.Length));
                return msget;
            }
        }
        /// <summary>
        /// Método que gera a assinatura das mensagens de cancelamento,
        /// devendo as informações ser ordenadas na seguinte forma:
        /// Inscrição Prestador + Número NFSe
        /// </summary>
        /// <param name="inscricaoEmissor">Inscrição municipal do emissor</param>
        /// <param name="numNFSe">Número da NFSe</param>
        /// <param name="cert">Certificado digital</param>
        /// <returns>Assinatura gerada para o cancelamento</returns>
        public static byte[] AssinaCancelamentoSmfSP(string inscricaoEmissor, string numNFSe, X509Certificate2 cert)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaCancelamentoSmfSP"))
            {
                // Fields are left-padded with zeros to 8 and 12 characters. For example, "1234"
                // and "56" become "00001234000000000056" (20 characters). PadLeft never truncates,
                // so longer values pass through at full length.
                return AssinaTextoRSASHA1(cert, System.Text.Encoding.UTF8.GetBytes(inscricaoEmissor.PadLeft(8, '0') + numNFSe.PadLeft(12, '0')));
            }
        }
        #region Funções de apoio para geração de assinatura
        /// <summary>
        /// Signs the UTF-8 bytes of Value and returns the signature as Base64.
        /// </summary>
        public static string AssinaTextoRSASHA1(X509Certificate2 certificado, string Value)
        {
            return Convert.ToBase64String(AssinaTextoRSASHA1(certificado, System.Text.Encoding.UTF8.GetBytes(Value)));
        }
        /// <summary>
        /// Hashes Value with SHA-1 and returns a PKCS#1 v1.5 RSA signature over that hash.
        /// SetHashAlgorithm must name the same algorithm that produced hashValue.
        /// </summary>
        public static byte[] AssinaTextoRSASHA1(X509Certificate2 certificado, byte[] Value)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaTextoRSASHA1"))
            {
                Log.Info("Assinando arquivo com o certificado digital");
                RSA chavePrivada = certificado.GetRSAPrivateKey();
                RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter(chavePrivada);
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

                Log.Debug($"Certificado ART(ProjN): [{certificado.FriendlyName}]");

                //Cria tabela de HASH
                byte[] hashValue = sha1.ComputeHash(Value);

                //Configura formatador 
                rsaFormatter.SetHashAlgorithm("SHA1");

                //Retorna o arquivo devidamente assinado em formato de array          
                return rsaFormatter.CreateSignature(hashValue);

            }
        }

        public static string AssinaTextoSHA1(string value)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaTextoSHA1"))
            {
                Log.Info("Método AssinaTextoSHA1");

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

                //Cria tabela de HASH
                byte[] hashValue = sha1.ComputeHash(ConvertUtils.ConvertStringToByte(value));
                // Turns the 20-byte hash into 40 lowercase hex characters with no separators.
                return BitConverter.ToString(hashValue).Replace("-", string.Empty).ToLower();

            }
        }

        public static string HashSha1ToBase64(string value)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("HashSHA1ToBase64"))
            {
                Log.Debug("Método HashSHA1ToBase64 - Valor a ser convertido " + value);

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();


                //Cria tabela de HASH
                byte[] hash = sha1.ComputeHash(ConvertUtils.ConvertStringToByte(value));
                // A 20-byte SHA-1 hash encodes to 28 Base64 characters.
                string result = Convert.ToBase64String(hash);

                Log.Debug("Método HashSHA1ToBase64 - Valor Convertido " + result);
                return result;
            }
        }

        #endregion
        #region Assinatura de XML

        public static MemoryStream AssinaListaRps(MemoryStream ms, string node, string child, X509Certificate2 cert)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("AssinaListaRps"))
            {
                Log.Info("Assinando os RPS da Lista de RPS");
                //Carrega o xml
                XmlDocument doc = new XmlDocument();
                doc.Load(ms);

                //Busca a lista de rpss para assinar
                ArrayList rpsLists = XmlUtils.GetAllXmlNodes(doc, node);

                // Each match from GetAllXmlNodes is treated as a list whose direct children are
                // signed one by one, each with its own Signature.
                foreach (XmlNode rpsList in rpsLists)
                {
                    //Assina cada rps dentro da Lista de RPS
                    for (int i = 0; rpsList != null && i < rpsList.ChildNodes.Count; i++)
                    {
                        // Name is the qualified name, so any namespace prefix must be part of
                        // child for a match.
                        if (rpsList.ChildNodes[i].Name == child)
                        {
                            Log.Debug(string.Format("Assinando {0} na posição {1}", child, i));

                            //Assina o rps
                            MemoryStream msfromXml = new MemoryStream(ConvertUtils.StringToUTF8ByteArray(rpsList.ChildNodes[i].OuterXml));
                            XmlNode xmlSigned = SignDoc(msfromXml, cert);
                            XmlNode docSig = doc.ImportNode(xmlSigned, true);
                            // The Signature is appended inside the child, not to rpsList, so
                            // rpsList.ChildNodes.Count and the indices stay stable during the
                            // loop.
                            rpsList.ChildNodes[i].AppendChild(docSig);
                        }
                    }
                }

                MemoryStream msget = new MemoryStream();
                XmlTextWriter tw = new XmlTextWriter(msget, Encoding.UTF8);
                doc.WriteTo(tw);
                tw.Flush();
                msget.Position = 0;

                return msget;
            }
        }

        public static string UTF8ByteArrayToString(byte[] characters)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("UTF8ByteArrayToString"))
            {
                // Decodes the bytes as UTF-8.
                return new UTF8Encoding().GetString(characters);
            }
        }

        /// <summary>
        /// Efetua a assinatura do arquivo XML
        /// </summary>
        /// <param name="xmlOriginal">Documento XML que será assinado</param>
        /// <param name="x509Certificate">Certificado Digital A1 ou A3 que será utilizado para assinar o XML</param>
        /// <returns>Documento XMLSigned</returns>
        public static XmlNode SignDoc(MemoryStream xmlOriginal, X509Certificate2 x509Certificate)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("SignDoc"))
            {
                XmlElement signedXML = null;

                try
                {
                    if (xmlOriginal == null)
                        throw new ArgumentNullException("xmlOriginal");

                    if (x509Certificate == null)
                    {
                        throw new ArgumentNullException("x509Certificate");
                    }

                    // Rewinding lets a stream that has already been written or read be loaded from
                    // its start.
                    xmlOriginal.Position = 0;

                    XmlDocument xml = new XmlDocument();
                    xml.PreserveWhitespace = false;

                    //Carrega Xml
                    xml.Load(xmlOriginal);

                    Log.Debug(string.Format("Certificado ART(ProjN): [{0}]", x509Certificate.FriendlyName));

                    //Configurar o XML para assinar
                    SignedXml signedXml = new SignedXml(xml);

                    // GetRSAPrivateKey supplies the private key that ComputeSignature uses to sign
                    // SignedInfo.
                    signedXml.SigningKey = x509Certificate.GetRSAPrivateKey();

                    //Referencia da URL.
                    Reference reference = new Reference();
                    string id = GetId(xml);
                    // With an Id, the reference points to that element, e.g. Id="L1" gives "#L1".
                    // Without one, the empty URI covers the whole copied document.
                    reference.Uri = id == string.Empty ? string.Empty : "#" + id;

                    //Aplica o método de transformação para assinatura digital enveloped signature
                    XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                    reference.AddTransform(env);

                    //Adiciona o método de canonização
                    XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                    // Transforms run in the order they are added: the Signature is removed first,
                    // then the remaining XML is canonicalized before digesting.
                    reference.AddTransform(c14);

                    signedXml.AddReference(reference);

                    //Busca dados do certificado digital para gravar no elemento X509Data
                    KeyInfo keyInfo = new KeyInfo();
                    // KeyInfoX509Data embeds the signing certificate so that a verifier can take
                    // the public key from the Signature itself.
                    KeyInfoX509Data keyInfoData = new KeyInfoX509Data(x509Certificate);

                    keyInfo.AddClause(keyInfoData);

                    //Anexa informações do certificado digital no documento de assinatura
                    signedXml.KeyInfo = keyInfo;
                    signedXml.ComputeSignature();
                    signedXML = signedXml.GetXml();
                }
                catch (CryptographicException ex)
                {
                    string msg = string.Format("XML depois da assinatura:{0}{0}{1}",
                        Environment.NewLine, ex.Message);
                    Log.Error(msg, ex);
                    // Only CryptographicException is caught and re-thrown with the logged message.
                    // Argument and XML errors propagate unchanged.
                    throw new CryptographicException(msg);
                }
                return signedXML;
            }
        }
        /// <summary>
        /// Método que retorna a tag id encontrada no XMLdoc passado como parametro.
        /// caso não encontre será retornado uma string vazia.
        /// </summary>
        public static string GetId(XmlDocument doc)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("GetId"))
            {
                // Both queries return the first match in document order anywhere in the document.
                // "Id" takes precedence over "id" when both exist.
                XmlAttribute xmlAttr = (XmlAttribute)doc.SelectSingleNode("//@Id");
                XmlAttribute xmlAttrMinusculo = (XmlAttribute)doc.SelectSingleNode("//@id");

                if (xmlAttr != null)
                    return xmlAttr.Value;
                if (xmlAttrMinusculo != null)
                    return xmlAttrMinusculo.Value;
                Log.Info("O XML não tem uma tag Id para referencia da transform.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Verifica a assinatura do Documento Xml
        /// </summary>
        /// <param name="messageToVerify">Documento assinado a ser verificado</param>
        /// <returns></returns>
        public bool VerifyMessage(XmlDocument messageToVerify)
        {
            using (ThreadContext.Stacks["AssinaDocs"].Push("VerifyMessage"))
            {
                Log.Info("Validando a assinatura do XML.");

                XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                manager.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");
                manager.AddNamespace("nfse", "http://localhost:8080/WsNFe2/lote_rps");
                //sem a tag de assinatura a mensagem não é válida
                XmlNodeList signatureList = messageToVerify.SelectNodes("//sig:Signature", manager);
                if (signatureList.Count == 0)
                    return false;

                // The last Signature in document order is checked. For a document signed with
                // AssinaListaRps and then AssinaLote on an enclosing node, this is the lote
                // Signature, because it is appended after the nested RPS signatures.
                XmlElement signature = (XmlElement)signatureList[signatureList.Count - 1];
                if (signature == null)
                    return false;

                SignedXml signedXml = new SignedXml(messageToVerify);
                signedXml.LoadXml(signature);
                AsymmetricAlgorithm signKey;

                // CheckSignatureReturningKey verifies with the key carried in the Signature's
                // KeyInfo and returns it through signKey, which is then ignored.
                bool ret = signedXml.CheckSignatureReturningKey(out signKey);

                Log.Info(string.Format("Validado. Retorno: {0}", ret));
                return ret;
            }
        }
        #endregion

    }
}
