using System;
using System.IO;
using System.Xml;
using SharedUtils;

// Assina um nó de um XML com um certificado A1 e confere a assinatura.
// Uso: mono Example.exe certificado.pfx senha lote.xml NomeDoNo
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.Error.WriteLine("Uso: Example.exe certificado.pfx senha lote.xml NomeDoNo");
            return 2;
        }

        CertificadoUtils.SituacaoCertificado status;
        var cert = CertificadoUtils.GetCertificate(args[0], args[1], false, out status);
        Console.WriteLine(status.GetDescriptionValue());
        if (cert == null)
            return 1;

        var assinado = AssinaDocs.AssinaLote(new MemoryStream(File.ReadAllBytes(args[2])), args[3], cert);
        var doc = new XmlDocument();
        doc.Load(assinado);
        Console.WriteLine(doc.OuterXml);
        Console.WriteLine(new AssinaDocs().VerifyMessage(doc));
        return 0;
    }
}
