/*
 * Finds services on the network with one UDP datagram. Find sends "service=NAME" to Target and
 * collects replies until the timeout runs out. It keeps each reply whose service key equals the
 * requested name, wrapped with the sender's address as a ServiceInformation. Requests and replies
 * use the newline-separated key=value text that Parse reads.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace lordetra.services.Network
{
    /// <summary>
    /// Сведения об ответившей службе: пары ключ=значение из ответа
    /// </summary>
    public class ServiceInformation
    {
        private readonly Dictionary<string, string> _values;

        public string Title => Get("title");
        public string Description => Get("description");

        /// <summary>
        /// IP адрес ответившего узла
        /// </summary>
        public string ResponsedFrom { get; }

        internal ServiceInformation(Dictionary<string, string> values, string from)
        {
            _values = values;
            ResponsedFrom = from;
        }

        public bool Exists(string key) => _values.ContainsKey(key);

        public string Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Поиск служб в сети: один UDP запрос "service=ИМЯ", ответы - строки ключ=значение
    /// </summary>
    public static class Discovery
    {
        /// <summary>
        /// Куда уходит запрос: настройки DiscoveryAddress и DiscoveryPort, по умолчанию широковещательный адрес
        /// </summary>
        public static IPEndPoint Target { get; set; } = new IPEndPoint(
            IPAddress.Parse(ConfigurationManager.AppSettings["DiscoveryAddress"] ?? "255.255.255.255"),
            int.Parse(ConfigurationManager.AppSettings["DiscoveryPort"] ?? "55023"));

        public static List<ServiceInformation> Find(string service, int timeout)
        {
            var result = new List<ServiceInformation>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                udp.EnableBroadcast = true;
                var request = Encoding.UTF8.GetBytes("service=" + service + "\n");
                udp.Send(request, request.Length, Target);

                var end = DateTime.Now.AddMilliseconds(timeout);
                while (true)
                {
                    // The remaining wait is recomputed before each receive, so the timeout bounds
                    // the whole search rather than each reply. For example, with timeout 1000 and
                    // a reply after 300 ms, the next receive waits about 700 ms.
                    var left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) break;
                    udp.Client.ReceiveTimeout = left;
                    IPEndPoint from = null;
                    byte[] data;
                    try
                    {
                        data = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        // A receive timeout arrives as a SocketException and ends the search with
                        // the replies gathered so far. Other socket errors end it the same way.
                        break;
                    }
                    var values = Parse(Encoding.UTF8.GetString(data));
                    if (values.TryGetValue("service", out var name) && name == service)
                        result.Add(new ServiceInformation(values, from.Address.ToString()));
                }
            }
            return result;
        }

        /// <summary>
        /// Разбирает строки ключ=значение
        /// </summary>
        public static Dictionary<string, string> Parse(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (var line in text.Split('\n'))
            {
                // Lines with no '=' or starting with '=' are skipped. Trimming also drops a
                // trailing \r from CRLF text, and a repeated key keeps its last value. For
                // example, "a = 1\nb\n=x\na=2" gives a = 2.
                var i = line.IndexOf('=');
                if (i > 0) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return values;
        }
    }
}
