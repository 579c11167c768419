// Stand-in for the hospital's EMR (electronic medical record) signing server: one account, files
// kept in memory, on http://127.0.0.1:<port>/. Usage: EmrServer.exe <port> <username> <password>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EmrServer
{
    public class Program
    {
        const string AlreadySent = "Hồ sơ đã được trình ký trước đó, vui lòng huỷ ký trước khi trình ký lại.";
        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        readonly string username, password;
        readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        readonly ConcurrentDictionary<string, byte[]> files = new ConcurrentDictionary<string, byte[]>();
        /// <summary>FileDocTypeCode + "/" + FileName of each record sent and not cancelled, with its file path.</summary>
        readonly ConcurrentDictionary<string, string> records = new ConcurrentDictionary<string, string>();

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("EMR server on http://127.0.0.1:" + args[0] + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Starts serving in the background; stop it with the listener.</summary>
        public static HttpListener Start(int port, string username, string password)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var server = new Program(username, password);
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { server.Handle(listener.GetContext()); }
                    catch (HttpListenerException) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        Program(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            string path = request.Url.AbsolutePath;
            object answer;
            if (path == "/api/auth/login")
            {
                JObject login = JObject.Parse(Encoding.UTF8.GetString(body));
                if ((string)login["username"] == username && (string)login["password"] == password)
                {
                    string token = Guid.NewGuid().ToString("N");
                    tokens[token] = true;
                    answer = Answer(token, 0, "Đăng nhập thành công");
                }
                else
                    answer = Answer(null, 1, "Sai tên đăng nhập hoặc mật khẩu");
            }
            else if (!tokens.ContainsKey((request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
            {
                context.Response.StatusCode = 401;
                answer = Answer(null, 401, "Unauthorized");
            }
            else if (path == "/api/Sign/SendFilesSign")
                answer = SendFilesSign(request.ContentType, body);
            else if (path == "/api/Sign/ViewFileBase64")
                answer = View(request.QueryString["filePath"]);
            else if (path == "/api/Sign/ViewFileBase64ByCode")
                answer = View(records.TryGetValue(request.QueryString["FileDocTypeCode"] + "/" + request.QueryString["FileName"], out string filePath) ? filePath : "");
            else if (path == "/api/Sign/SendCancelFileSignCode")
            {
                JObject cancel = JObject.Parse(Encoding.UTF8.GetString(body));
                answer = records.TryRemove(cancel["FileDocTypeCode"] + "/" + cancel["FileName"], out _)
                    ? Answer(true, 0, "Hủy ký thành công") : Answer(false, 1, "Không tìm thấy hồ sơ");
            }
            else
            {
                context.Response.StatusCode = 404;
                answer = Answer(null, 404, "Not found");
            }
            byte[] output = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }

        static object Answer(object data, int errorCode, string message) =>
            new { Data = data, Message = message, Result = errorCode == 0 ? 1 : 0, ErrorCode = errorCode, MessageCode = errorCode.ToString() };

        /// <summary>Reads the multipart form, keeps the file and records it under its doc type and name.</summary>
        object SendFilesSign(string contentType, byte[] body)
        {
            string boundary = "--" + Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var fields = new System.Collections.Generic.Dictionary<string, string>();
            byte[] file = null;
            foreach (string part in Latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0) continue;
                string name = Regex.Match(part.Substring(0, split), "name=\"?([^\";\r\n]+)").Groups[1].Value;
                string value = part.Substring(split + 4, Math.Max(0, part.Length - split - 6));
                if (name == "File")
                    file = Latin1.GetBytes(value);
                else
                    fields[name] = Encoding.UTF8.GetString(Latin1.GetBytes(value));
            }
            fields.TryGetValue("FileDocTypeCode", out string docType);
            fields.TryGetValue("FileName", out string fileName);
            if (file == null || file.Length == 0)
                return Answer(null, 2, "Thiếu file ký số");
            string key = docType + "/" + fileName;
            string filePath = "/files/" + Guid.NewGuid().ToString("N") + "/" + fileName;
            if (!records.TryAdd(key, filePath))
                return Answer(null, 1, AlreadySent);
            files[filePath] = file;
            return Answer(new { FileName = fileName, FilePath = filePath, SignDate = DateTime.Now, CurrentStep = 1, SignStatus = 0 }, 0, "Trình ký thành công");
        }

        object View(string filePath) =>
            filePath != null && files.TryGetValue(filePath, out byte[] file)
                ? Answer(Convert.ToBase64String(file), 0, "") : Answer(null, 3, "Không tìm thấy file");
    }
}
