/*
 * Downloads a document over HTTP and parses it as XML, returning null instead of throwing when
 * anything fails. GetXML reads the whole response into memory before it parses anything.
 */
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Threading;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public static class webxmlDAL
    {
        public static XmlDocument GetXML(string url, int timeoutSeconds = 10)
        {
            XmlDocument doc = null;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                // Both timeouts are in milliseconds, so the default of 10 seconds becomes 10000.
                // ReadWriteTimeout limits each read of the response stream below.
                req.Timeout = timeoutSeconds * 1000; //miliseconds
                req.ReadWriteTimeout = timeoutSeconds * 1000; //miliseconds
                response = req.GetResponse() as HttpWebResponse;
                Stream responseStream = response.GetResponseStream();
                StringBuilder stringBuilder = new StringBuilder();
                byte[] buffer = new byte[8192];
                // One decoder for the whole stream keeps a character whose bytes fall across two
                // reads whole.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                int count = 0;
                do
                {
                    count = responseStream.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        stringBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                    }
                }
                while (count > 0);
                doc = new XmlDocument();
                doc.LoadXml(stringBuilder.ToString());
            }
            catch
            {
                // Any failure ends here: a bad URL, a timeout, an HTTP error or malformed XML.
                // Callers must check the result for null.
                doc = null;
            }
            finally
            {
                // Closing the response, whether or not the read worked, frees its connection for
                // the next request.
                if (response != null)
                {
                    response.Close();
                }
            }
            return doc;
        }
    }
}
