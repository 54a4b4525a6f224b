/*
 * Shared helpers: log and track file path patterns, plus the SOAP round trip. ReturnXMLSoap builds
 * the request text, ExecutePostSoap posts it and returns the body, and Deserializar strips
 * namespaces before reading the body into a type. The path fields are computed once at class load,
 * and the TRACK ones copy IntegraDortetec's static values at that moment. The patterns contain
 * {0}, which callers fill with the date as dd-MM-yyyy.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MELREREN
{
    public class Util
    {
        public static string LOGAMGEN = Caminho("LOG", "Log", @"\{0}\Log_{0}.txt");
        public static string LOGDIRECTORYAMGEN = Caminho("LOGDIRECTORY", "Log", string.Empty);
        public static string LOGDIRECTORYDATEAMGEN = Caminho("LOGDIRECTORYDATE", "Log", @"\{0}");
        public static string TRACKAMGEN = IntegraDortetec.TRACK;
        public static string TRACKDIRECTORYAMGEN = IntegraDortetec.TRACKDIRECTORY;
        public static string TRACKDIRECTORYDATEAMGEN = IntegraDortetec.TRACKDIRECTORYDATE;

        /// <summary>
        /// Uses the AppSettings value plus the suffix when set. With LOG set to C:\logs, LOGAMGEN
        /// becomes C:\logs\{0}\Log_{0}.txt. Without the setting, it uses the executing assembly's
        /// folder from CodeBase plus \ and the folder name, then removes the "file:\" prefix that
        /// the URI leaves.
        /// </summary>
        private static string Caminho(string chave, string pasta, string sufixo)
        {
            string valor = ConfigurationSettings.AppSettings[chave];

            return !string.IsNullOrEmpty(valor) ? valor + sufixo :
                   (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\" + pasta + sufixo).Replace("file:\\", string.Empty);
        }

        public static bool IsEquals(string valor, string[] valores)
        {
            // LINQ Contains with ordinal string equality. A null array throws
            // ArgumentNullException.
            return valores.Contains(valor);
        }

        /// <summary>
        /// Serializa o objeto como XML SOAP.
        /// </summary>
        public static string ReturnXMLSoap(object objeto, bool omitirDeclaracao)
        {
            try
            {
                // Passing an explicit namespace set makes the serializer declare only soapenv,
                // instead of its default xsi and xsd declarations.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");

                using (StringWriter sw = new StringWriter())
                {
                    // Over a StringWriter, a written declaration names utf-16. The inner using
                    // disposes the writer, flushing it, before sw.ToString() is read.
                    using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings() { OmitXmlDeclaration = omitirDeclaracao }))
                    {
                        new XmlSerializer(objeto.GetType()).Serialize(xw, objeto, ns);
                    }
                    return sw.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Envia o XML SOAP por POST e devolve o corpo da resposta.
        /// </summary>
        public static string ExecutePostSoap(string url, string xml, string action, ContentType tipo, Charset charset)
        {
            try
            {
                // Underscores in the enum member name become hyphens, so a member named UTF_8
                // gives the encoding name UTF-8.
                string nomeCharset = charset.ToString().Replace("_", "-");
                byte[] buffer = Encoding.GetEncoding(nomeCharset).GetBytes(xml);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                // The length is the encoded byte count, not the string length. The two differ once
                // the XML has multi-byte characters.
                request.ContentLength = buffer.Length;
                // The SOAPAction header is the URL with the action text appended.
                request.Headers.Add("SOAPAction", url + action);
                // Json maps to application/json and SoapXml to application/soap+xml. Anything else
                // falls back to text/xml, always followed by the charset name.
                request.ContentType = (tipo == ContentType.Json ? "application/json" : tipo == ContentType.SoapXml ? "application/soap+xml" : "text/xml") + "; charset=" + nomeCharset;

                using (Stream output = request.GetRequestStream())
                {
                    output.Write(buffer, 0, buffer.Length);
                }

                // A non-success HTTP status surfaces as a WebException from GetResponse. Only
                // successful replies reach ReadToEnd.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Le a resposta do servidor, sem os namespaces, no tipo informado.
        /// </summary>
        public static object Deserializar(string xml, Type tipo)
        {
            // Malformed XML throws XmlException here.
            XDocument doc = XDocument.Parse(xml);
            // Removing the xmlns declarations first leaves the element names for the prefix and
            // namespace removal that follow.
            doc.Descendants().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            IntegraDortetec.RemoveNamespacePrefix(doc.Root);

            return IntegraDortetec.Deserializar(IntegraDortetec.RemoveAllXmlNamespace(doc.ToString()), tipo);
        }
    }
}
