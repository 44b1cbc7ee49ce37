/*
 * Each test instance creates a fresh Maildir, starts a local SMTP server process that stores
 * received mail there, and waits until its port accepts connections. Dispose kills the server and
 * deletes the folder. The test sends three messages through MailUtils, waits for three files in
 * new, and checks the headers the server wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SharedUtils.Tests
{
    /// <summary>
    /// Envia por um servidor SMTP real, o aiosmtpd do Debian (/usr/bin/python3), que o teste inicia em
    /// 127.0.0.1:25 e que grava cada mensagem recebida numa Maildir.
    /// </summary>
    public class MailUtilsTests : IDisposable
    {
        const string Servidor = "127.0.0.1";
        const int Porta = 25;
        /// <summary>
        /// A unique folder per instance keeps messages from separate runs apart.
        /// </summary>
        readonly string maildir = Path.Combine(Path.GetTempPath(), "maildir-" + Guid.NewGuid().ToString("N"));
        readonly Process smtp;

        public MailUtilsTests()
        {
            foreach (var pasta in new[] { "new", "cur", "tmp" })
                Directory.CreateDirectory(Path.Combine(maildir, pasta));
            smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m aiosmtpd -n -l {Servidor}:{Porta} -c aiosmtpd.handlers.Mailbox {maildir}") { UseShellExecute = false });
            // Readiness is polled by opening and closing a TCP connection; a refused connection
            // raises SocketException, which counts as not ready.
            Esperar(() => { try { new TcpClient(Servidor, Porta).Close(); return true; } catch (SocketException) { return false; } });
        }

        public void Dispose()
        {
            smtp.Kill();
            smtp.WaitForExit();
            Directory.Delete(maildir, true);
        }

        static bool Esperar(Func<bool> pronto)
        {
            // Calls pronto every 100 ms for up to 20 seconds and returns false if it never
            // succeeds.
            for (var fim = DateTime.Now.AddSeconds(20); DateTime.Now < fim; Thread.Sleep(100))
                if (pronto()) return true;
            return false;
        }

        /// <summary>
        /// Single fails if no message, or more than one, carries the subject, so each subject sent
        /// must be unique.
        /// </summary>
        string Mensagem(string assunto) => Directory.GetFiles(Path.Combine(maildir, "new"))
            .Select(File.ReadAllText).Single(m => m.Contains("Subject: " + assunto));

        [Fact]
        public void SendMail_EntregaTextoHtmlEAnexoAoServidor()
        {
            // The sender carries surrounding spaces that the send has to accept, and the third
            // argument must come out as the Reply-To header.
            MailUtils.SendMail(" nfse@empresa.example ", "cliente@empresa.example", "resposta@empresa.example", "Texto", "corpo simples", Servidor, null, null, Porta);
            MailUtils.SendMailHtml("nfse@empresa.example", "a@empresa.example;invalido;B@Empresa.example", null, "Html", "<b>nota</b>", Servidor, null, null, Porta);
            var anexo = new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("<Nfse/>")), "nota.xml");
            MailUtils.SendMailHtmlAtachment("nfse@empresa.example", "c@empresa.example", "copia@empresa.example", null, "Anexo", "<p>segue</p>", Servidor, null, null, anexo, Porta);

            Assert.True(Esperar(() => Directory.GetFiles(Path.Combine(maildir, "new")).Length == 3), "as três mensagens não chegaram");

            var texto = Mensagem("Texto");
            Assert.Contains("X-RcptTo: cliente@empresa.example", texto);
            Assert.Contains("Reply-To: resposta@empresa.example", texto);
            Assert.Contains("text/plain", texto);

            var html = Mensagem("Html");
            // The semicolon list keeps its valid addresses in order and with their case, and
            // leaves out the invalid entry.
            Assert.Contains("X-RcptTo: a@empresa.example, B@Empresa.example", html);
            Assert.Contains("text/html", html);

            var comAnexo = Mensagem("Anexo");
            // The copy address is delivered to and also listed in the Cc header.
            Assert.Contains("X-RcptTo: c@empresa.example, copia@empresa.example", comAnexo);
            Assert.Contains("Cc: copia@empresa.example", comAnexo);
            Assert.Contains("text/html", comAnexo);
            // The attachment keeps its file name, and its content travels Base64 encoded.
            Assert.Contains("name=nota.xml", comAnexo);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("<Nfse/>")), comAnexo);
        }
    }
}
