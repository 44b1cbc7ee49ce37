/*
 * Builds System.Net.Mail messages and sends them over SMTP without waiting for delivery. The
 * string overloads parse addresses and, for the HTML variants, split and filter recipient lists.
 * They then pass these to the MailAddress overloads, which fill a MailMessage and hand it to
 * SendSmptMessage. SendSmptMessage starts SmtpClient.Send on a delegate's BeginInvoke, and
 * smtp_SendCompleted ends it later. A send failure therefore never reaches the caller; it is only
 * written to the debug log. Each method pushes its own label onto the log4net NDC stack for the
 * length of the call.
 */
namespace SharedUtils
{
    using System;
    using System.Net;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using log4net;

    public class MailUtils : BaseUtils
    {
        #region Private Methods

        /// <summary>
        /// Its signature matches SmtpClient.Send, so Send can be started through BeginInvoke and
        /// finished with EndInvoke. Delegate BeginInvoke is available only on .NET Framework.
        /// </summary>
        private delegate void SendMessageDelegate(MailMessage message);

        /// <summary>
        /// Returns false for null. Otherwise it matches case-insensitively against a pattern that
        /// accepts a quoted local part, or a local part with no doubled dots that starts and ends
        /// with a letter or digit. The domain must be a bracketed dotted IPv4 address or
        /// dot-separated labels ending in letters.
        /// </summary>
        private static bool ValidarEmail(string mail)
        {
            using (ThreadContext.Stacks["NDC"].Push("VALIDATE_EMAIL"))
            {
                if (mail == null) return false;
                return Regex.IsMatch(mail, @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z][\-a-z]*[a-z]))$", RegexOptions.IgnoreCase);
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Port 25 turns SSL off, and any other port turns EnableSsl on. Credentials are attached
        /// only when an account name is given; otherwise the client connects without them.
        /// </summary>
        public static void SendSmptMessage(string smtpAccount, string smtpPassword, string smtpServerIp, MailMessage message, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("ASYNC"))
            {
                var smtp = new SmtpClient(smtpServerIp) { Port = port, EnableSsl = (port == 25 ? false:true) };
                
                if (!string.IsNullOrEmpty(smtpAccount))
                {
                    smtp.Credentials = new NetworkCredential(smtpAccount, smtpPassword);
                }

                var sendDelegate = new SendMessageDelegate(smtp.Send);
                // The delegate itself is passed as the async state so the callback can recover it
                // and call EndInvoke on the same instance. The method returns as soon as the send
                // has been started.
                sendDelegate.BeginInvoke(message, smtp_SendCompleted, sendDelegate);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the send ends. EndInvoke rethrows whatever Send threw,
        /// and the catch logs it at debug level only.
        /// </summary>
        private static void smtp_SendCompleted(IAsyncResult ar)
        {
            using (ThreadContext.Stacks["NDC"].Push("ASYNC"))
            {
                try
                {
                    // get private context and data out of the status argument
                    var delegateInstance = (SendMessageDelegate)ar.AsyncState;
                    delegateInstance.EndInvoke(ar);
                }
                catch (Exception err)
                {
                    Log.Debug("Erro ao enviar email", err);
                }
            }
        }

        /// <summary>
        /// Builds a single-recipient message. The reply-to address is added only when given, and
        /// the HTML flag decides how the body is read.
        /// </summary>
        public static void SendMailMessage(MailAddress from, MailAddress to, MailAddress replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, bool IsbodyHtml, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_MESSAGE"))
            {
                var message = new MailMessage(from, to) { Subject = subject, Body = msg };

                if (replyTo != null) { message.ReplyToList.Add(replyTo); }

                message.IsBodyHtml = IsbodyHtml;

                SendSmptMessage(smtpAccount, smtpPassword, smtpServerIp, message, port);
            }
        }

        /// <summary>
        /// Trims both addresses and forwards with no reply-to. A malformed or empty address makes
        /// the MailAddress constructor throw before anything is sent.
        /// </summary>
        public static void SendMail(string from, string to, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL"))
            {
                SendMail(new MailAddress(from.Trim()), new MailAddress(to.Trim()), null, subject, msg, smtpServerIp, smtpAccount, smtpPassword, port);
            }
        }

        /// <summary>
        /// An empty or null replyTo becomes no reply-to. Any other value is trimmed and parsed, so
        /// a malformed one throws.
        /// </summary>
        public static void SendMail(string from, string to, string replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL"))
            {
                SendMail(new MailAddress(from.Trim()),
                        new MailAddress(to.Trim()),
                        string.IsNullOrEmpty(replyTo) ? null : new MailAddress(replyTo.Trim()),
                         subject, msg, smtpServerIp, smtpAccount, smtpPassword, port);
            }
        }

        public static void SendMailHtml(string from, string to, string replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                var collectionTo = new MailAddressCollection();

                char[] delimiter = new char[] { ';', ',' };

                if (to != null)
                {
                    foreach (var m in to.Split(delimiter))
                    {
                        if (ValidarEmail(m.Trim()))
                        {
                            collectionTo.Add(new MailAddress(m));
                        }
                    }
                }

                MailAddress replyer = null;
                // An invalid reply-to is also dropped without notice rather than throwing, unlike
                // the from address, which is parsed unchecked.
                if (!string.IsNullOrWhiteSpace(replyTo)) { if (ValidarEmail(replyTo.Trim())) { replyer = new MailAddress(replyTo); } }

                SendMailHtml(new MailAddress(from.Trim()), collectionTo, replyer, subject, msg, smtpServerIp, smtpAccount, smtpPassword, port);
            }
        }

        /// <summary>
        /// The To and CC lists are filtered like those in SendMailHtml. The reply-to is not
        /// validated here, so a malformed one throws when it is parsed.
        /// </summary>
        public static void SendMailHtmlAtachment(string from, string to, string cc, string replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, Attachment anexo, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                var collectionTo = new MailAddressCollection();
                var collectionCc = new MailAddressCollection();

                char[] delimiter = new char[] { ';', ',' };

                if (to != null)
                {
                    foreach (var m in to.Split(delimiter))
                    {
                        if (ValidarEmail(m.Trim()))
                        {
                            collectionTo.Add(new MailAddress(m));
                        }
                    }
                }

                if (cc != null)
                {
                    foreach (var c in cc.Split(delimiter))
                    {
                        if (ValidarEmail(c.Trim()))
                        {
                            collectionCc.Add(new MailAddress(c));
                        }
                    }
                }

                SendMailHtmlAtachment(new MailAddress(from.Trim()), collectionTo, collectionCc,
                            string.IsNullOrEmpty(replyTo) ? null : new MailAddress(replyTo.Trim()),
                            subject, msg, smtpServerIp, smtpAccount, smtpPassword, anexo, port);
            }
        }
        
        /// <summary>
        /// Enviar email simples.
        /// </summary>
        /// <param name="from">Email de origem.</param>
        /// <param name="to">Email de destino.</param>
        /// <param name="subject">Assunto do email.</param>
        /// <param name="msg">Corpo do Email.</param>
        /// <param name="smtpServerIp">Servidor smtp.</param>
        /// <param name="smtpAccount">Conta do servidor smtp</param>
        /// <param name="smtpPassword">Senha do servidor smtp</param>
        public static void SendMail(MailAddress from, MailAddress to, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                // Forwards with a null reply-to into the overload that builds a plain-text
                // message.
                SendMail(from, to, null, subject, msg, smtpServerIp, smtpAccount, smtpPassword, port);
            } // using
        }

        /// <summary>
        /// Enviar email simples.
        /// </summary>
        /// <param name="from">Email de origem.</param>
        /// <param name="to">Email de destino.</param>
        /// <param name="subject">Assunto do email.</param>
        /// <param name="msg">Corpo do Email.</param>
        /// <param name="smtpServerIp">Servidor smtp.</param>
        /// <param name="smtpAccount">Conta do servidor smtp</param>
        /// <param name="smtpPassword">Senha do servidor smtp</param>
        public static void SendMail(MailAddress from, MailAddress to,MailAddress replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                // Passes false for the HTML flag, so both plain SendMail paths send the body as
                // plain text.
                SendMailMessage(from, to, replyTo, subject, msg, smtpServerIp, smtpAccount, smtpPassword, false, port);
            } // using
        }

        /// <summary>
        /// Enviar email como Html.
        /// </summary>
        /// <param name="from">Email de origem.</param>
        /// <param name="to">Email de destino.</param>
        /// <param name="subject">Assunto do email.</param>
        /// <param name="msg">Corpo do Email.</param>
        /// <param name="smtpServerIp">Servidor smtp.</param>
        /// <param name="smtpAccount">Conta do servidor smtp</param>
        /// <param name="smtpPassword">Senha do servidor smtp</param>
        public static void SendMailHtml(MailAddress from, MailAddressCollection to,MailAddress replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                int i;
                var message = new MailMessage();
                message.From = from;

                // An empty collection ends the call without sending and without any error.
                if (to.Count == 0) return;
                //Limitar Destinatarios
                if (to.Count > 0)
                {
                    // The counter starts at 1 and adds while below 5, so at most four addresses
                    // are used. With six addresses, the first four go into To and the rest are
                    // ignored.
                    i = 1;
                    foreach (var m in to)
                    {
                        if (i < 5)
                        {
                            message.To.Add(m);
                            i++;
                        }
                        else { break; }
                    }
                }
                if (replyTo != null) { message.ReplyToList.Add(replyTo); }
                message.Subject = subject;
                message.Body = msg;
                message.IsBodyHtml = true;

                SendSmptMessage(smtpAccount, smtpPassword, smtpServerIp, message, port);
            } // using
        }

        public static void SendMailHtmlAtachment(MailAddress from, MailAddress to, MailAddress cc, MailAddress replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, Attachment anexo, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                // This MailMessage constructor needs a To address; the CC and reply-to are added
                // only when non-null.
                var message = new MailMessage(from, to);

                if (cc != null) message.CC.Add(cc);
                    
                // The attachment is added as given, so the caller still owns the Attachment and
                // its stream.
                message.Attachments.Add(anexo);
                message.Subject = subject;
                message.Body = msg;
                if (replyTo != null) { message.ReplyToList.Add(replyTo); }
                message.IsBodyHtml = true;

                SendSmptMessage(smtpAccount, smtpPassword, smtpServerIp, message, port);
            } // using
        }

        public static void SendMailHtmlAtachment(MailAddress from, MailAddressCollection to, MailAddressCollection cc, MailAddress replyTo, string subject, string msg, string smtpServerIp, string smtpAccount, string smtpPassword, Attachment anexo, int port)
        {
            using (ThreadContext.Stacks["NDC"].Push("SENDMAIL_HTML"))
            {
                int i;
                var message = new MailMessage();
                message.From = from;

                // Returns without sending only when both lists are empty. If only CC has
                // addresses, the message goes out with CC recipients and an empty To.
                if (to.Count == 0 & cc.Count == 0) return;
                //Limitar Destinatarios
                if (to.Count > 0)
                {
                    i = 1;
                    foreach (var m in to)
                    {
                        if (i < 5)
                        {
                            message.To.Add(m);
                            i++;
                        }
                        else { break; }
                    }
                }
                //Limitar CC
                if (cc.Count > 0)
                {
                    // The CC list has the same four-address cap, counted separately from To, so
                    // one message can carry up to eight recipients.
                    i = 1;
                    foreach (var c in cc)
                    {
                        if (i < 5)
                        {
                            message.CC.Add(c);
                            i++;
                        }
                        else { break; }
                    }
                }
                message.Attachments.Add(anexo);
                message.Subject = subject;
                message.Body = msg;
                if (replyTo != null) { message.ReplyToList.Add(replyTo); }
                message.IsBodyHtml = true;

                SendSmptMessage(smtpAccount, smtpPassword, smtpServerIp, message, port);
            } // using
        }

        #endregion
    }
}
