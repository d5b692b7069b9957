// 文档服务器的替身（stand-in for the document server）：文档服务器在这里无法取得。
// 从JSON数据文件读入图纸（projectId, dwgFileId, dwgFileName），对每个请求
// {projectId, packageId, fileNames} 返回该项目中文件名完全一致的图纸 [{dwgFileId, dwgFileName}]。
// 用法：FileServer.exe <监听地址，如 http://localhost:8765/> <数据文件>
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace FileServer
{
    public class Drawing
    {
        public string projectId { get; set; }

        public string dwgFileId { get; set; }

        public string dwgFileName { get; set; }
    }

    public class FileIdRequest
    {
        public string projectId { get; set; }

        public string packageId { get; set; }

        public List<string> fileNames { get; set; }
    }

    public class FileServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Drawing> drawings;

        public FileServer(string prefix, string dataFile)
        {
            drawings = JsonConvert.DeserializeObject<List<Drawing>>(File.ReadAllText(dataFile));
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    FileIdRequest request;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        request = JsonConvert.DeserializeObject<FileIdRequest>(reader.ReadToEnd());
                    }
                    var found = drawings
                        .Where(d => d.projectId == request.projectId && request.fileNames.Contains(d.dwgFileName))
                        .Select(d => new { d.dwgFileId, d.dwgFileName });
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(found));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public static void Main(string[] args)
        {
            new FileServer(args[0], args[1]).Start();
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
