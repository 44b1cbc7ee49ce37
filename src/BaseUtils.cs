/*
 * Shared base for the utility classes. Its static constructor creates the Log used by every
 * subclass, finds the application directory, and configures log4net from a log.cfg file in that
 * directory. It runs once, before Log is first used.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Reflection;
using System.IO;
using log4net;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using System.Web.Hosting;
using System.Security.Permissions;


namespace SharedUtils
{
    public class BaseUtils
    {
        protected static readonly ILog Log;

        static BaseUtils()
        {
            // Log is assigned before the try block so that the catch below can still write the
            // fatal message.
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            string path = string.Empty;
            using (ThreadContext.Stacks["BASE"].Push("BaseUtils"))
            {
                try
                {
                    // A hosted web app uses the AppDomain base directory. Otherwise the directory
                    // of the executing assembly is used.
                    if (HostingEnvironment.IsHosted)
                    {
                        //Development Server/IIS
                        path = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    else
                    {
                        path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }

                    if (path == null)
                        throw new Exception("Diretório NÃO encontrado");

                    log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(path, "log.cfg")));

                    Log.Info(string.Format("Diretório do projeto: {0}", path));
                    Log.Info("Log inicializado.");
                    Log.Info(string.Format("Versão da DLL: {0}", Assembly.GetExecutingAssembly().GetName().Version));
                }
                catch (Exception ex)
                {
                    string msg = string.Format("{0}{1}Diretório do projeto: {2}", Environment.NewLine, "Erro na atribuição personalizada. ", path);
                    msg += MessageUtils.ExtractMessageAndStackTrace(ex);
                    Log.Fatal(msg, ex);
                    // An exception thrown from a static constructor surfaces as
                    // TypeInitializationException, and the type stays unusable for the rest of the
                    // AppDomain.
                    throw new Exception(msg);
                }
            }
        }

        public BaseUtils()
        {
        }
    }
}
