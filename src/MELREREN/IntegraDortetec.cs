/*
 * Client for a SOAP web service that handles login, orders, stock and invoices. Each method that
 * calls the service builds an envelope, posts it to the URL stored under the parameter key
 * DORTETEC_SERVER, and maps the reply onto a result object. Most envelopes are built by string
 * concatenation. Most replies are read with DataSet.ReadXml and a fixed table index. BuscarPedidos
 * instead strips namespaces and deserializes into Envelope with XmlSerializer. The constructor
 * creates one result object per operation and reuses it, so a call on the same instance overwrites
 * and returns the same object. FaturarPedido appends its request and reply to a per-day track file
 * through GravaAquivo.
 */
using DataBaseAccessLib;
using MELREREN.Entity;
using MELREREN.Entity.Data;
using MELREREN.LOG;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MELREREN
{
    [Serializable()]
    public class IntegraDortetec
    {
        /// <summary>
        /// Result holders created in SetInstance and handed back by reference. Callers get the same
        /// object on every call, and any field a later call does not set keeps its earlier value.
        /// For example, a successful Logar after a failed one still carries the old message.
        /// </summary>
        private IntegraDortetecLogar ologin;
        private IntegraDortetecBuscarPedidos oBuscarPedidos;
        private IntegraDortetecAceitarPedido oAceitarPedido;
        private IntegraDortetecInformarEstoque oInformarEstoque;
        private IntegraDortetecFaturarPedido oFaturarPedido;
        private IntegraDortetecInformarNFDevolucao oInformarNFDevolucao;
        private IntegraDortetecCancelarNF oCancelarNF;
        private IntegraDortetecNFPedido oNfPedido;

        /// <summary>
        /// Path template of the daily track file, where {0} is the date text. When AppSettings
        /// TRACK has a value V, the template is V\{0}\Track_{0}.txt. Otherwise it is the executing
        /// assembly's folder plus \Track\{0}\Track_{0}.txt. GetDirectoryName on the CodeBase URI
        /// leaves a "file:\" prefix, which the Replace strips. The value is read once, when the
        /// type is initialized.
        /// </summary>
        public static string TRACK = System.Configuration.ConfigurationSettings.AppSettings["TRACK"] != null ?
                                     !string.IsNullOrEmpty(System.Configuration.ConfigurationSettings.AppSettings["TRACK"].ToString()) ?
                                                           System.Configuration.ConfigurationSettings.AppSettings["TRACK"].ToString() + @"\{0}\Track_{0}.txt" :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track\{0}\Track_{0}.txt").Replace("file:\\", string.Empty) :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track\{0}\Track_{0}.txt").Replace("file:\\", string.Empty);

        /// <summary>
        /// Root folder for track output, taken from AppSettings TRACKDIRECTORY or else assembly
        /// folder\Track. GravaAquivo creates it if it is missing.
        /// </summary>
        public static string TRACKDIRECTORY = System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORY"] != null ?
                                     !string.IsNullOrEmpty(System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORY"].ToString()) ?
                                                           System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORY"].ToString() :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track").Replace("file:\\", string.Empty) :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track").Replace("file:\\", string.Empty);

        /// <summary>
        /// Per-day folder template with {0} as the date text. The file from TRACK can only be
        /// opened if its folder exists, and with all three keys unset this template and TRACK
        /// resolve to the same day folder.
        /// </summary>
        public static string TRACKDIRECTORYDATE = System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORYDATE"] != null ?
                                     !string.IsNullOrEmpty(System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORYDATE"].ToString()) ?
                                                           System.Configuration.ConfigurationSettings.AppSettings["TRACKDIRECTORYDATE"].ToString() + @"\{0}" :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track\{0}").Replace("file:\\", string.Empty) :
                                                           (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\Track\{0}").Replace("file:\\", string.Empty);


        /// <summary>
        /// Appends one entry to the current day's track file: a separator line, the time as
        /// HH:mm:ss, and the given text labelled Json. Folders are created first because
        /// StreamWriter does not create missing directories. The file is written in
        /// Encoding.Default.
        /// </summary>
        public void GravaAquivo(string Arquivo)
        {


            try
            {
                if (!System.IO.Directory.Exists(TRACKDIRECTORY))
                    System.IO.Directory.CreateDirectory(TRACKDIRECTORY);


                // The day folder name uses dd-MM-yyyy, the same date format that is passed into
                // TRACK at the next step.
                if (!System.IO.Directory.Exists(string.Format(TRACKDIRECTORYDATE, DateTime.Now.ToString("dd-MM-yyyy"))))
                    System.IO.Directory.CreateDirectory(string.Format(TRACKDIRECTORYDATE, DateTime.Now.ToString("dd-MM-yyyy")));


                // Append mode, so every call during one day adds to the same file instead of
                // replacing it.
                using (StreamWriter objStreamWriter = new StreamWriter(string.Format(TRACK, DateTime.Now.ToString("dd-MM-yyyy")), true, System.Text.Encoding.Default))
                {
                    objStreamWriter.WriteLine(string.Format("********************\r\n\r\nHora: [{0:HH:mm:ss}]", DateTime.Now));
                    objStreamWriter.WriteLine(string.Format("\r\nJson: [{0}]\r\n", Arquivo));
                    objStreamWriter.Flush();
                    objStreamWriter.Close();
                }
            }
            catch (Exception err)
            {
                // Any I/O failure reaches the caller; in FaturarPedido that lands in its catch and
                // yields status ERRO.
                throw err;
            }




        }

        /// <summary>
        /// Builds every result holder up front so the service methods can assign fields without
        /// null checks.
        /// </summary>
        public IntegraDortetec()
        {
            SetInstance();
        }

        private void SetInstance()
        {
            ologin = new IntegraDortetecLogar();
            oBuscarPedidos = new IntegraDortetecBuscarPedidos();
            oAceitarPedido = new IntegraDortetecAceitarPedido();
            oInformarEstoque = new IntegraDortetecInformarEstoque();
            oFaturarPedido = new IntegraDortetecFaturarPedido();
            oInformarNFDevolucao = new IntegraDortetecInformarNFDevolucao();
            oCancelarNF = new IntegraDortetecCancelarNF();
            oNfPedido = new IntegraDortetecNFPedido();


        }

        /// <summary>
        /// Logs in with email and password and returns ologin with the token taken from the reply's
        /// "return" column. Both values are escaped with SecurityElement.Escape, so characters such
        /// as &lt; or &amp; do not break the envelope. On success status is "OK". Failures are
        /// caught and reported as status "ERRO" with the exception message, and the request and any
        /// reply text are kept on ologin.
        /// </summary>
        public IntegraDortetecLogar Logar(string Login, string Senha)
        {
            string RequestEntry = string.Empty;
            string ResponseEntry = string.Empty;

                
            try
            {

                // Both settings are process-wide ServicePointManager properties, so they affect
                // every later HTTP connection in the process, not only this call. TLS 1.0, 1.1 and
                // 1.2 are allowed.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // An empty string comes back when the key has no row, and WebRequest.Create then
                // throws UriFormatException, which here ends in the ERRO branch.
                string url = GetParametroValue("DORTETEC_SERVER");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                RequestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + url.Replace("https", "http") + @"'>
                                    <soapenv:Header/>
                                    <soapenv:Body>
                                        <ser:logar soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                            <email xsi:type='xsd:string'>" + System.Security.SecurityElement.Escape(Login) + @"</email>
                                            <pwd xsi:type='xsd:string'>" + System.Security.SecurityElement.Escape(Senha) + @"</pwd>
                                        </ser:logar>
                                    </soapenv:Body>
                                </soapenv:Envelope>";


                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(RequestEntry);

                request.Accept = "text/xml";
                request.Method = "POST";
                request.ContentLength = buffer.Length;
                // The SOAPAction header is the endpoint URL plus "#logar"; each method below uses
                // its own operation name the same way.
                request.Headers.Add("SOAPAction", url + "#logar");
                request.ContentType = "text/xml;charset=UTF-8";

                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);
                ResponseEntry = reader.ReadToEnd();

                reader.Close();
                stream.Close();

                // ReadXml infers one table per nested element level of the reply. XmlResolver =
                // null keeps it from fetching any external DTD or entity while reading.
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(ResponseEntry)) { XmlResolver = null });
                // Table 2 is expected to hold the logar result with a "return" column. A reply
                // with fewer tables makes the indexer throw IndexOutOfRangeException, which the
                // catch turns into ERRO.
                DataTable dtlogin = ds.Tables[2];

                if (dtlogin != null)
                {
                    // With no rows, ologin comes back unchanged from whatever the previous call
                    // left in it.
                    if (dtlogin.Rows.Count > 0)
                    {
                        ologin.token = dtlogin.Rows[0]["return"].ToString();
                        ologin.status = "OK";
                        ologin.XMLRequest = RequestEntry;
                        ologin.XMLResponse = ResponseEntry;


                    }
                }
                response.Close();
                return ologin;

            }
            catch (Exception err)
            {
                // ProtocolError means the server answered with a non-success HTTP status. Its body
                // is still read from the exception's Response, so a SOAP fault text ends up in
                // XMLResponse.
                if (err is WebException && ((WebException)err).Status == WebExceptionStatus.ProtocolError)
                {
                    var resp = (HttpWebResponse)((WebException)err).Response;
                    using (var stream = resp.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                      
                        ResponseEntry = reader.ReadToEnd();
                        ologin.status = "ERRO";
                        ologin.message = err.Message;
                        ologin.XMLRequest = RequestEntry;
                        ologin.XMLResponse = ResponseEntry;
                        return ologin;
                    }


                }
                else
                {
                    // Other failures such as DNS, timeout or parsing errors keep ResponseEntry as
                    // it was. It is empty if the failure came before the read, or the full text if
                    // only parsing failed.
                    ologin.status = "ERRO";
                    ologin.message = err.Message;
                    ologin.XMLRequest = RequestEntry;
                    ologin.XMLResponse = ResponseEntry;
                    return ologin;
                }
            }
            

        }

        /// <summary>
        /// Fetches pending orders and converts each one into a PedidoData with its items, delivery
        /// address and customer document. The token is inserted without escaping. Any failure is
        /// rethrown as a plain Exception.
        /// </summary>
        public IntegraDortetecBuscarPedidos BuscarPedidos(string Token)
        {

            try
            {

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string url = GetParametroValue("DORTETEC_SERVER");

                string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                   <soapenv:Header/>
                   <soapenv:Body>
                      <ser:buscarPedidos soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                         <token xsi:type='xsd:string'>" + Token + @"</token>
                      </ser:buscarPedidos>
                   </soapenv:Body>
                </soapenv:Envelope>";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(requestEntry);




                request.Method = "POST";
                request.ContentLength = buffer.Length;
                request.Headers.Add("SOAPAction", url + "#buscarPedidos");
                // This and several later methods send application/soap+xml, while Logar,
                // FaturarPedido and the second InformarEstoque send text/xml.
                request.ContentType = "application/soap+xml; charset=utf-8";

                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);
                string responseEntry = reader.ReadToEnd();
                response.Close();
                // PreserveWhitespace keeps the reply's line breaks; the CRLF pairs are removed
                // later as text.
                XDocument doc = XDocument.Parse(responseEntry, LoadOptions.PreserveWhitespace);
                
                
                // Namespace declarations are dropped before the prefixes are stripped. Otherwise
                // RemoveNamespacePrefix would turn xmlns:soapenv into a plain attribute named
                // soapenv.
                doc.Descendants().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
                RemoveNamespacePrefix(doc.Root);
                responseEntry = RemoveAllXmlNamespace(doc.ToString());
                // After prefix stripping, xsi:type and xsi:nil appear as type="xsd:..." and
                // nil="true". These exact fragments are deleted for string, int and float, so
                // other type names such as xsd:decimal remain in the text. The result has bare
                // element names for XmlSerializer to map onto Envelope.
                responseEntry = responseEntry.Replace("nil=\"true\"", "").Replace("type=\"xsd:string\"", "").Replace("type=\"xsd:int\"", "").Replace("type=\"xsd:float\"", "").Replace("\r\n", "");

                // Body is dereferenced without a null check; a reply without it raises
                // NullReferenceException, which reaches the catch.
                Envelope response_envelope = (Envelope)Deserializar(responseEntry, typeof(Envelope));

                // The null-conditional chain leaves message and status null when the response or
                // Return element is missing.
                oBuscarPedidos.message = response_envelope.Body.BuscarPedidosResponse?.Return?.Message;
                oBuscarPedidos.status = response_envelope.Body.BuscarPedidosResponse?.Return?.Status;
                                
                // A fresh list on each call, so orders from an earlier call on this instance never
                // carry over.
                oBuscarPedidos.ListPedidos = new List<PedidoData>();

                if (response_envelope.Body.BuscarPedidosResponse != null)
                {
                    if (response_envelope.Body.BuscarPedidosResponse.Return != null)
                    {
                        if (response_envelope.Body.BuscarPedidosResponse.Return.Pedidos != null)
                        {
                            if (response_envelope.Body.BuscarPedidosResponse.Return.Pedidos.Item != null)
                            {
                                foreach (MELREREN.Entity.Item item in response_envelope.Body.BuscarPedidosResponse.Return.Pedidos.Item)
                                {
                                    PedidoData pedido = new PedidoData();

                                    // The array grows by one slot per item. It starts at length 1,
                                    // and after each item i increases and the array is resized to
                                    // i only while i <= Count. With 3 items: fill [0], i=2 resize
                                    // to 2; fill [1], i=3 resize to 3; fill [2], i=4, no resize,
                                    // so the final length is 3. With zero items the array stays at
                                    // length 1 holding null.
                                    PedidoItemData[] lstItem = new PedidoItemData[1];
                                    int i = 1;
                                    // A null Itens or Item collection throws
                                    // NullReferenceException here and aborts the whole call.
                                    foreach (MELREREN.Entity.Item itemBusca in item.Itens.Item)
                                    {


                                        lstItem[i - 1] = new PedidoItemData();
                                        lstItem[i - 1].Ean = itemBusca.Ean;
                                        lstItem[i - 1].Sku = itemBusca.Sku;
                                        lstItem[i - 1].Nome = itemBusca.Nome;
                                        // float.Parse uses the current culture. Unit and total
                                        // values are divided by 100, so "1990" becomes 19.9, while
                                        // quantity is taken as is.
                                        lstItem[i - 1].Quantidade = float.Parse(itemBusca.Quantidade);
                                        lstItem[i - 1].Valor_unitario = float.Parse(itemBusca.Valor_unitario) / 100;
                                        lstItem[i - 1].Valor_total = float.Parse(itemBusca.Valor_total) / 100;

                                        i = i + 1;
                                        if (i <= item.Itens.Item.Count)
                                            Array.Resize(ref lstItem, i);
                                    }

                                    // A non-numeric order code throws FormatException, which ends
                                    // the whole batch rather than skipping that order.
                                    pedido.Cod_pedido = int.Parse(item.Cod_pedido);
                                    pedido.Condicao_pagamento = item.Condicao;
                                    pedido.Forma_pagamento = item.Forma;

                                    // Only the delivery address and the customer's CPF/CNPJ are
                                    // filled; other PedidoData members are left at their defaults.
                                    pedido.Endereco = new EnderecosData()
                                    {
                                        Entrega = new EnderecoData()
                                        {
                                            Logradouro = item.Logradouro,
                                            Numero = item.Numero,
                                            Complemento = item.Complemento,
                                            Bairro = item.Bairro,
                                            Cep = item.Cep,
                                            Cidade = item.Cidade,
                                            Estado = item.Uf
                                        }
                                    };

                                    pedido.Cliente = new ClienteData()
                                    {
                                        Cpf_cnpj = item.Cnpj,
                                    };

                                    pedido.Itens = lstItem;

                                    oBuscarPedidos.ListPedidos.Add(pedido);


                                }

                            }

                        }

                    }


                }



                return oBuscarPedidos;

            }
            catch (Exception err)
            {
                // The original exception type is lost; callers receive a plain Exception whose
                // message carries the original message followed by its stack trace text.
                throw new Exception(err.Message + " " + err.StackTrace);
            }


        }

        /// <summary>
        /// Sends the invoice XML for a partial order. It returns oFaturarPedido with status and
        /// message from the reply, or status "ERRO" on any caught failure. Both the request, with
        /// the token masked, and the raw reply are appended to the daily track file.
        /// </summary>
        public IntegraDortetecFaturarPedido FaturarPedido(string Token, int id_pedido_parcial, string XmlNF)
        {
            string RequestEntry = string.Empty;
            string ResponseEntry = string.Empty;
            
            try
            {

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string url = GetParametroValue("DORTETEC_SERVER");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);


                // The invoice XML goes inside CDATA, so its markup is carried as text and not
                // parsed as part of the envelope.
                RequestEntry = @" 
                        <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                           <soapenv:Header/>
                           <soapenv:Body>
                              <ser:faturarPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                 <token xsi:type='xsd:string'>" + Token + @"</token>
                                 <id_pedido xsi:type='xsd:int'>" + id_pedido_parcial.ToString() + @"</id_pedido>
                                 <nf_xml xsi:type='xsd:string'><![CDATA[" + XmlNF + @"]]></nf_xml>
                              </ser:faturarPedido>
                           </soapenv:Body>
                        </soapenv:Envelope>
                        ";

                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(RequestEntry);

                // The token is replaced by *** in the logged copy only. The empty check is needed
                // because String.Replace throws ArgumentException on an empty search string. This
                // log write comes before the POST, so if it fails the invoice is never sent and
                // the result is ERRO.
                GravaAquivo("PedidoParcial " + id_pedido_parcial.ToString() +  " Request= " + (string.IsNullOrEmpty(Token) ? RequestEntry : RequestEntry.Replace(Token, "***")));

                request.Method = "POST";
                request.ContentLength = buffer.Length;
                request.Headers.Add("SOAPAction", url + "#faturarPedido");
                request.ContentType = "text/xml; charset=utf-8";


                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);

                ResponseEntry = reader.ReadToEnd();
                response.Close();

                // The reply is logged before parsing, so it is on disk even when the parse below
                // fails.
                GravaAquivo("PedidoParcial " + id_pedido_parcial.ToString() + " Response= " + ResponseEntry);


                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(ResponseEntry)) { XmlResolver = null });
                // Table 3 is expected to carry "status" and "message" columns. A missing table or
                // column throws, and the catch keeps the raw reply in XMLResponse.
                DataTable dtFaturarPedido = ds.Tables[3];

                if (dtFaturarPedido != null)
                {
                    if (dtFaturarPedido.Rows.Count > 0)
                    {
                        oFaturarPedido.status = dtFaturarPedido.Rows[0]["status"].ToString();
                        oFaturarPedido.message = dtFaturarPedido.Rows[0]["message"].ToString();
                        oFaturarPedido.XMLRequest = RequestEntry;
                        oFaturarPedido.XMLResponse = ResponseEntry;
                    }
                }

                return oFaturarPedido;

            }
            catch (Exception err)
            {
                // Same split as in Logar: an HTTP error status keeps the server's body, and any
                // other failure keeps whatever reply text was read.
                if (err is WebException && ((WebException)err).Status == WebExceptionStatus.ProtocolError)
                {
                    var resp = (HttpWebResponse)((WebException)err).Response;
                    using (var stream = resp.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream);

                        ResponseEntry = reader.ReadToEnd();
                        oFaturarPedido.status = "ERRO";
                        oFaturarPedido.message = err.Message;
                        oFaturarPedido.XMLRequest = RequestEntry;
                        oFaturarPedido.XMLResponse = ResponseEntry;
                        return oFaturarPedido;
                    }

                }
                else
                {
                    oFaturarPedido.status = "ERRO";
                    oFaturarPedido.message = err.Message;
                    oFaturarPedido.XMLRequest = RequestEntry;
                    oFaturarPedido.XMLResponse = ResponseEntry;
                    return oFaturarPedido;
                }
            }
        }

        /// <summary>
        /// Accepts or rejects an order using the values on the given object. The returned object is
        /// this instance's oAceitarPedido, not the argument. Only Motivo is XML-escaped. There is
        /// no try/catch, so network, HTTP and parse errors reach the caller as thrown.
        /// </summary>
        public IntegraDortetecAceitarPedido AceitarPedido(IntegraDortetecAceitarPedido pedido)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string url = GetParametroValue("DORTETEC_SERVER");
            string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                               <soapenv:Header/>
                               <soapenv:Body>
                                  <ser:aceitarPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                     <token xsi:type='xsd:string'>" + pedido.token + @"</token>
                                     <id_pedido xsi:type='xsd:int'>" + pedido.CodPedido + @"</id_pedido>
                                     <aceite xsi:type='xsd:string'>" + pedido.Aceite + @"</aceite>
                                     <nro_pedido_distribuidor xsi:type='xsd:int'>" + pedido.NumeroPedidoDistribuidor + @"</nro_pedido_distribuidor>
                                     <previsao_entrega xsi:type='xsd:string'>" + pedido.PrazoEntrega + @"</previsao_entrega>
                                     <motivo xsi:type='xsd:string'>" + System.Security.SecurityElement.Escape(pedido.Motivo) + @"</motivo>
                                  </ser:aceitarPedido>
                               </soapenv:Body>
                            </soapenv:Envelope>";


            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] buffer = encoder.GetBytes(requestEntry);

            request.Method = "POST";
            request.ContentLength = buffer.Length;
            request.Headers.Add("SOAPAction", url + "#aceitarPedido");
            request.ContentType = "application/soap+xml; charset=utf-8";

            Stream output = request.GetRequestStream();
            output.Write(buffer, 0, buffer.Length);
            output.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            StreamReader reader = new StreamReader(stream);
            string responseEntry = reader.ReadToEnd();
            reader.Close();
            stream.Close();

            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
            // Table 3 must exist or the indexer throws. With zero rows the status and message from
            // a previous call remain on oAceitarPedido.
            DataTable dtAceitarPedido = ds.Tables[3];
            if (dtAceitarPedido != null)
            {
                if (dtAceitarPedido.Rows.Count > 0)
                {
                    oAceitarPedido.status = dtAceitarPedido.Rows[0]["status"].ToString();
                    oAceitarPedido.message = dtAceitarPedido.Rows[0]["message"].ToString();
                }
            }
            // Dispose releases the connection; the reader and stream were already closed above.
            response.Dispose();

            return oAceitarPedido;
        }

        /// <summary>
        /// Reports delivery of an invoice by its key and receipt date. Unlike the other methods, it
        /// returns a new response object on every call. The date is sent as yyyy-MM-dd. Errors are
        /// not caught.
        /// </summary>
        public IntegraDortetecEntregarNFResponse EntregarNF(IntegraDortetecEntregarNF nf)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            IntegraDortetecEntregarNFResponse oResponse = new IntegraDortetecEntregarNFResponse();

            string responseEntry = string.Empty;
            string url = GetParametroValue("DORTETEC_SERVER");
            string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                       <soapenv:Header/>
                       <soapenv:Body>
                          <ser:entregarNF soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                             <token xsi:type='xsd:string'>" + nf.token + @"</token>
                             <chave_nf xsi:type='xsd:string'>" + nf.chave + @"</chave_nf>
                             <data_recebimento xsi:type='xsd:string'>" + nf.dataEntrega.ToString("yyyy-MM-dd") + @"</data_recebimento>
                          </ser:entregarNF>
                       </soapenv:Body>
                    </soapenv:Envelope>";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] buffer = encoder.GetBytes(requestEntry);

            request.Method = "POST";
            request.ContentLength = buffer.Length;
            request.Headers.Add("SOAPAction", url + "#entregarNF");
            request.ContentType = "application/soap+xml; charset=utf-8";

            Stream output = request.GetRequestStream();
            output.Write(buffer, 0, buffer.Length);
            output.Close();


            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            StreamReader reader = new StreamReader(stream);
            responseEntry = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
            // If the reply has no rows in table 3, the new response object comes back with its
            // default Status and Message.
            DataTable dtEntregaNF = ds.Tables[3];
            if (dtEntregaNF != null)
            {
                if (dtEntregaNF.Rows.Count > 0)
                {
                    oResponse.Status = dtEntregaNF.Rows[0]["status"].ToString();
                    oResponse.Message = dtEntregaNF.Rows[0]["message"].ToString();
                }
            }
            response.Dispose();

            return oResponse;
        }

        /// <summary>
        /// Stock report built from a typed request. Util serializes the envelope and posts it
        /// instead of concatenating text, and the endpoint is trimmed of surrounding spaces.
        /// </summary>
        public InformarEstoqueResult InformarEstoque(InformarEstoqueRequest InformarEstoque)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            InformarEstoqueResult retorno = new InformarEstoqueResult();

            try
            {
                string endpoint = GetParametroValue("DORTETEC_SERVER").Trim();
                informarEstoque request = new informarEstoque();
                request.informarEstoqueRequest = InformarEstoque;

                EnvelopeInformarEstoque envelope = new EnvelopeInformarEstoque();
                envelope.body = new ResponseBodyInformarEstoque<informarEstoque>();
                envelope.body.informarEstoque = request;

                string envelopeXml = Util.ReturnXMLSoap(envelope, true);

                string strRetornoXml = Util.ExecutePostSoap(endpoint, envelopeXml, "#informarEstoque", ContentType.TextXml, Charset.UTF_8);

                // The reply is mapped onto the same Envelope type used by BuscarPedidos; a missing
                // InformarEstoqueResponse throws NullReferenceException, which is caught below.
                Envelope response_envelope = (Envelope)Util.Deserializar(strRetornoXml, typeof(Envelope));

                retorno = response_envelope.Body.InformarEstoqueResponse.InformarEstoqueResult;
            }
            catch (Exception ex)
            {
                // Message and stack trace are joined with no separator into a new plain Exception.
                throw new Exception(ex.Message + ex.StackTrace);
            }

            return retorno;
        }

        /// <summary>
        /// Text-built stock report: one item element per ItemEstoque with EAN, lot and quantity,
        /// wrapped with token and CNPJ. Status and message from table 3 land in oInformarEstoque.
        /// Errors are rethrown.
        /// </summary>
        public IntegraDortetecInformarEstoque InformarEstoque(string Token, string CNPJ, ItensEstoque lstItens )
        {
            

                
            try
            {
                
                string url = GetParametroValue("DORTETEC_SERVER");

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                string strLstItens = "";

                // An empty list produces an empty itens element. A null lstItens or ItemEstoque
                // collection throws NullReferenceException before anything is sent.
                foreach (ItemEstoque it in lstItens.ItemEstoque)
                {
                    strLstItens += @"
                             <item xsi:type='ser:ItemEstoque'>           
                               <ean xsi:type='xsd:string'>"+ it.Ean + @"</ean>
                               <lote xsi:type='xsd:string'>" + it.Lote + @"</lote>
                               <quantidade xsi:type='xsd:int'>" + it.Quantidade.ToString() + @"</quantidade>
                             </item>
                             ";

                
                }
                
           
                // The ser namespace URI here is fixed text, different from the one in the other
                // hand-built envelopes and unrelated to the configured URL.
                string requestEntry = @" <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='https://production.example/api/server'>
                                       <soapenv:Header/>
                                       <soapenv:Body>
                                          <ser:informarEstoque soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                             <token xsi:type='xsd:string'>" + Token + @"</token>
                                             <cnpj xsi:type='xsd:string'>" + CNPJ + @"</cnpj>
                                             <itens xsi:type='ser:ItensEstoque'>
                                              " + strLstItens + @"
                                             </itens>
                                          </ser:informarEstoque>
                                       </soapenv:Body>
                                    </soapenv:Envelope>
                                    ";




                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(requestEntry);




                request.Method = "POST";
                request.ContentLength = buffer.Length;
                request.Headers.Add("SOAPAction", url + "#informarEstoque");
                request.ContentType = "text/xml; charset=utf-8";

                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);
                string responseEntry = reader.ReadToEnd();
                response.Close();

                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
                DataTable dtInformarEstoque = ds.Tables[3];

                if (dtInformarEstoque != null)
                {
                    if (dtInformarEstoque.Rows.Count > 0)
                    {
                        oInformarEstoque.status = dtInformarEstoque.Rows[0]["status"].ToString();
                        oInformarEstoque.message = dtInformarEstoque.Rows[0]["message"].ToString();

                    }
                }


                return oInformarEstoque;
            }
            catch (Exception err)
            {
                throw err;
            }

        }

        /// <summary>
        /// Sends a return invoice's XML inside CDATA and returns oInformarNFDevolucao with status
        /// and message from table 3. Nothing is caught, so failures reach the caller as thrown.
        /// </summary>
        public IntegraDortetecInformarNFDevolucao InformarNFDevolucao(string Token, string nf)
        {

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string url = GetParametroValue("DORTETEC_SERVER");
            string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                       <soapenv:Header/>
                       <soapenv:Body>
                          <ser:informarNFDevolucao soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                             <token xsi:type='xsd:string'>" + Token + @"</token>
                             <nf_xml xsi:type='xsd:string'><![CDATA[" + nf + @"]]></nf_xml>
                          </ser:informarNFDevolucao>
                       </soapenv:Body>
                    </soapenv:Envelope>";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] buffer = encoder.GetBytes(requestEntry);

            request.Method = "POST";
            request.ContentLength = buffer.Length;
            request.Headers.Add("SOAPAction", url + "#informarNFDevolucao");
            request.ContentType = "application/soap+xml; charset=utf-8";

            Stream output = request.GetRequestStream();
            output.Write(buffer, 0, buffer.Length);
            output.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            StreamReader reader = new StreamReader(stream);
            string responseEntry = reader.ReadToEnd();
            response.Close();

            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
            DataTable dtInformarNF = ds.Tables[3];

            if (dtInformarNF != null)
            {
                if (dtInformarNF.Rows.Count > 0)
                {
                    oInformarNFDevolucao.status = dtInformarNF.Rows[0]["status"].ToString();
                    oInformarNFDevolucao.message = dtInformarNF.Rows[0]["message"].ToString();

                }
            }

            return oInformarNFDevolucao;

        }

        /// <summary>
        /// Cancels an invoice given its key and number, both sent as unescaped strings. It returns
        /// oCancelarNF, whose fields keep earlier values if the reply has no rows.
        /// </summary>
        public IntegraDortetecCancelarNF CancelarNota(string Token, string chave, string numero)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string url = GetParametroValue("DORTETEC_SERVER");
            string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                   <soapenv:Header/>
                   <soapenv:Body>
                      <ser:cancelarNota soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                         <token xsi:type='xsd:string'>" + Token + @"</token>
                         <chave xsi:type='xsd:string'>" + chave + @"</chave>
                         <numero_nota xsi:type='xsd:string'>" + numero + @"</numero_nota>
                      </ser:cancelarNota>
                   </soapenv:Body>
                </soapenv:Envelope>";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] buffer = encoder.GetBytes(requestEntry);

            request.Method = "POST";
            request.ContentLength = buffer.Length;
            request.Headers.Add("SOAPAction", url + "#cancelarNota");
            request.ContentType = "application/soap+xml; charset=utf-8";

            Stream output = request.GetRequestStream();
            output.Write(buffer, 0, buffer.Length);
            output.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            StreamReader reader = new StreamReader(stream);
            string responseEntry = reader.ReadToEnd();
            response.Close();


            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
            DataTable dtCancelarNota = ds.Tables[3];

            if (dtCancelarNota != null)
            {
                if (dtCancelarNota.Rows.Count > 0)
                {
                    oCancelarNF.status = dtCancelarNota.Rows[0]["status"].ToString();
                    oCancelarNF.message = dtCancelarNota.Rows[0]["message"].ToString();

                }
            }


            return oCancelarNF;
        }

        /// <summary>
        /// Permite informar a Nota Fiscal referente a Venda Realizada
        /// </summary>
        public IntegraDortetecNFPedido NFPedido(string Token, string nf)
        {

            // Sends the sale invoice XML inside CDATA and, beyond status and message, stores the
            // whole SOAP reply text in nf. Any failure is rethrown as a new Exception carrying
            // only the original message.
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string url = GetParametroValue("DORTETEC_SERVER");
                string requestEntry = @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://staging.example/api/server'>
                   <soapenv:Header/>
                   <soapenv:Body>
                      <ser:NFPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                         <token xsi:type='xsd:string'>" + Token + @"</token>
                         <nf_xml xsi:type='xsd:string'><![CDATA[" + nf + @"]]></nf_xml>
                      </ser:NFPedido>
                   </soapenv:Body>
                </soapenv:Envelope>";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(requestEntry);

                request.Method = "POST";
                request.ContentLength = buffer.Length;
                request.Headers.Add("SOAPAction", url + "#NFPedido");
                request.ContentType = "application/soap+xml; charset=utf-8";
                // This is the only method that sets a User-Agent header; it is a fixed value.
                request.UserAgent = "123456";

                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader reader = new StreamReader(stream);
                string responseEntry = reader.ReadToEnd();
                response.Close();


                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(responseEntry)) { XmlResolver = null });
                // Same table-3 layout as the other status/message replies; a reply with fewer
                // tables throws and ends in the catch.
                DataTable dtNfPedido = ds.Tables[3];

                if (dtNfPedido != null)
                {
                    if (dtNfPedido.Rows.Count > 0)
                    {
                        oNfPedido.status = dtNfPedido.Rows[0]["status"].ToString();
                        oNfPedido.message = dtNfPedido.Rows[0]["message"].ToString();
                        // nf receives the entire reply envelope, not an extracted invoice
                        // document.
                        oNfPedido.nf = responseEntry;
                    }
                }



                return oNfPedido;
            }
            catch (Exception err)
            {

                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Strips namespaces in place from an element, its attributes and its descendants by
        /// renaming each to its local name. Namespace is never null, so every element and attribute
        /// is renamed, which leaves already bare names unchanged.
        /// </summary>
        public static void RemoveNamespacePrefix(XElement element)
        {
            if (element.Name.Namespace != null)
                element.Name = element.Name.LocalName;

            // Attributes are copied, removed and re-added because an XAttribute's Name cannot be
            // changed. The copy is taken first so removal does not disturb the loop.
            var attrs = element.Attributes().ToArray();

            element.RemoveAttributes();
            foreach (var attr in attrs)
            {
                var name = attr;

                // Two attributes with the same local name in different namespaces, such as a:id
                // and b:id, would collide here, and Add throws InvalidOperationException on the
                // duplicate.
                if (attr.Name.Namespace != null)
                    name = new XAttribute(attr.Name.LocalName, attr.Value);

                element.Add(name);
            }

            // Descendants covers every level and each recursive call walks its own descendants
            // again, so deep elements are visited more than once. Later visits find the names
            // already bare.
            foreach (var child in element.Descendants())
                RemoveNamespacePrefix(child);
        }

        /// <summary>
        /// Removes xmlns declarations by regex over the raw text and returns the edited string.
        /// </summary>
        public static string RemoveAllXmlNamespace(string xmlData)
        {

            // Matches leading whitespace, xmlns, an optional colon with exactly one word
            // character, and a double-quoted value. So xmlns="u" and xmlns:a="u" match, but
            // xmlns:soapenv="u" and single-quoted values do not.
            string xmlnsPattern = "\\s+xmlns\\s*(:\\w)?\\s*=\\s*\\\"(?<url>[^\\\"]*)\\\"";

            MatchCollection matchCol = Regex.Matches(xmlData, xmlnsPattern);

            foreach (Match m in matchCol)
            {
                // Each matched text is removed everywhere it occurs, not only at the matched
                // position.
                xmlData = xmlData.Replace(m.ToString(), "");

            }
            return xmlData;

        }

        ///
        /// Serialier Objeto XML para objeto computavel
        ///
        public static object Deserializar(string xml, Type tipo)
        {
            //Indica qual arquivo xml que vai ser lido
            StringReader reader = new StringReader(xml);

            //Instancia a classe de serialização xml
            XmlSerializer ser = new XmlSerializer(tipo);
            // XmlSerializer needs the root element to match the root expected for tipo; mismatched
            // or malformed XML throws InvalidOperationException.
            return ser.Deserialize(reader);
        }

        /// <summary>
        /// Looks up a configuration value in the parameter table through ParametrosConfig filtered
        /// by key. It returns the parametroValue of the first row, or an empty string when the
        /// table is null or has no rows.
        /// </summary>
        public static string GetParametroValue(string Key)
        {
            string valor = string.Empty;
            try
            {

                ParametrosConfig objParam = new ParametrosConfig();
                objParam.parametroKey = Key;

                // Data-access errors propagate unchanged through the bare rethrow below, keeping
                // their original stack trace.
                DataTable dt = objParam.ListarFiltro();

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // When several rows match the key, only the first row's value is used.
                        valor = dt.Rows[0]["parametroValue"].ToString();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }


            return valor;



        }
    }
}
