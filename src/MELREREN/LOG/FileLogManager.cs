using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MELREREN.LOG
{
    /// <summary>
    /// Writes error logs and track messages to text files split by day. Every path comes from Util
    /// and takes today's date as dd-MM-yyyy in {0}.
    /// </summary>
    internal class FileLogManager
    {
        #region ***Métodos***

        /// <summary>
        /// Método responsável de chamar o método de registro e o tratamento de erro.
        /// </summary>
        /// <param name="oEx"></param>
        public static void CallLogWriter(Exception oEx)
        {
            WriteLog(oEx);
        }

        /// <summary>
        /// Método responsável de chamar o método de registro.
        /// </summary>
        /// <param name="sMessage"></param>
        public static void CallLogWriter(string sMessage)
        {
            WriteLog(sMessage);
        }

        /// <summary>
        /// Método que chama o registro de erro.
        /// </summary>
        /// <param name="oEx"></param>
        private static void WriteLog(Exception oEx)
        {
            LogTemplate(oEx);
        }

        /// <summary>
        /// Método que chama o registro.
        /// </summary>
        /// <param name="sMessage"></param>
        private static void WriteLog(string sMessage)
        {
            LogTemplate(sMessage);
        }

        /// <summary>
        /// Método responsável em registrar o erro.
        /// </summary>
        /// <param name="oEx"></param>
        private static void LogTemplate(Exception oEx)
        {
            try
            {
                // verifica se o diretorio existe.
                if (!(Directory.Exists(Util.LOGDIRECTORYAMGEN)))
                    Directory.CreateDirectory(Util.LOGDIRECTORYAMGEN);

                // The date uses dashes because a slash cannot appear in a folder name.
                // StreamWriter does not create missing folders, so this folder must exist before
                // the file is opened.
                if (!(Directory.Exists(string.Format(Util.LOGDIRECTORYDATEAMGEN, DateTime.Now.ToString("dd-MM-yyyy")))))
                    Directory.CreateDirectory(string.Format(Util.LOGDIRECTORYDATEAMGEN, DateTime.Now.ToString("dd-MM-yyyy")));

                // Grava o erro no arquivo.
                using (StreamWriter sw = new StreamWriter(string.Format(Util.LOGAMGEN, DateTime.Now.ToString("dd-MM-yyyy")), true, Encoding.Default))
                {
                    sw.WriteLine(System.Environment.NewLine);
                    sw.WriteLine("Log de Erro em " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                    sw.WriteLine(System.Environment.NewLine);
                    // Lists only the host's IPv4 addresses, as "IP: [a] IP: [b]". With none, it
                    // prints "IP: []".
                    sw.WriteLine("IP: [{0}]", string.Join("] IP: [", Dns.GetHostAddresses(Dns.GetHostName()).Where(x => Util.IsEquals(x.AddressFamily.ToString(), new string[] { "InterNetwork" }))));
                    sw.WriteLine(System.Environment.NewLine);
                    // TargetSite is null for an exception that was never thrown, so these two
                    // lines come out empty instead of failing.
                    sw.WriteLine("Classe Onde Ocorreu: \r\n" + oEx.TargetSite?.DeclaringType?.ToString());
                    sw.WriteLine(System.Environment.NewLine);
                    sw.WriteLine("Método que Lançou a Exceção: \r\n" + oEx.TargetSite?.ToString());
                    sw.WriteLine(System.Environment.NewLine);
                    sw.WriteLine("Erro Ocorrido: \r\n" + oEx.Message);
                    sw.WriteLine(System.Environment.NewLine);
                    sw.WriteLine("########################################");
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                // Any failure while logging, including the host name lookup, reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Método responsável em registrar a mensagem de rastreio.
        /// </summary>
        /// <param name="sMessage"></param>
        private static void LogTemplate(string sMessage)
        {
            try
            {
                // verifica se o diretorio existe.
                if (!(Directory.Exists(Util.TRACKDIRECTORYAMGEN)))
                    Directory.CreateDirectory(Util.TRACKDIRECTORYAMGEN);

                // verifica se o diretorio existe.
                if (!(Directory.Exists(string.Format(Util.TRACKDIRECTORYDATEAMGEN, DateTime.Now.ToString("dd-MM-yyyy")))))
                    Directory.CreateDirectory(string.Format(Util.TRACKDIRECTORYDATEAMGEN, DateTime.Now.ToString("dd-MM-yyyy")));

                // Grava a mensagem no arquivo.
                using (StreamWriter sw = new StreamWriter(string.Format(Util.TRACKAMGEN, DateTime.Now.ToString("dd-MM-yyyy")), true, Encoding.Default))
                {
                    // Each entry opens with a row of asterisks and the time of day. The date is
                    // only in the file path.
                    sw.WriteLine(string.Format("********************\r\n\r\nHora: [{0:HH:mm:ss}]", DateTime.Now));
                    sw.WriteLine("\r\nIP: [{0}]", string.Join("] IP: [", Dns.GetHostAddresses(Dns.GetHostName()).Where(x => Util.IsEquals(x.AddressFamily.ToString(), new string[] { "InterNetwork" }))));
                    sw.WriteLine(string.Format("\r\nTrack: [{0}]\r\n", sMessage));
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
