/*
 * Asks the document server for drawing IDs by sending the project, package and file names as JSON
 * with a Bearer token, and returns the server's list of ID and name pairs.
 */
using CDCD_JasonSerielData;
using CDCS_Static;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace CDCS_Model
{
    /// <summary>
    /// 项目相关的服务端请求
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// 按文件名向文档服务器取得图纸ID，失败时抛出异常
        /// </summary>
        public List<FileIDandName> GetFileIDByFileName(string projectId, string packageId, List<string> fileNames, string accessToken)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                // The anonymous object's property names become the JSON keys projectId, packageId
                // and fileNames.
                string request = JsonConvert.SerializeObject(new { projectId, packageId, fileNames });
                // UploadString sends a POST by default. It throws WebException for an error status
                // and throws when serverUrl is null.
                string response = client.UploadString(ApplicationVariable.serverUrl, request);
                return JsonConvert.DeserializeObject<List<FileIDandName>>(response);
            }
        }
    }
}
