/*
 * Runs the reference-relation flow from the command line against the shared static state. It first
 * fills ApplicationVariable with the workspace, the configured server URL and a fixed token, and
 * fills HostApplication.OpenDrawingXrefs from the arguments. It then saves the drawing's relation,
 * fills reference IDs by file name, reads the entry back by its ID and prints it as indented JSON.
 * The static values and the xref list are set before any RefRelationManage call.
 */
using CadHost;
using CDCD_JasonSerielData;
using CDCS_JsonFileUtil;
using CDCS_Model;
using CDCS_Static;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Example
{
    /// <summary>
    /// 代替CAD程序：打开图纸，保存参照关系，补全参照ID，读出并打印
    /// 用法：Example.exe 工作区 项目ID 包ID 图纸ID 图纸文件 [参照路径|状态|是否覆盖 ...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // At least five arguments are required; fewer make args[0] to args[4] throw
            // IndexOutOfRangeException.
            ApplicationVariable.workSpace = args[0];
            // Gives null when the config file has no serverUrl key.
            ApplicationVariable.serverUrl = ConfigurationManager.AppSettings["serverUrl"];
            ApplicationVariable.tokenInfo = new TokenInfo { access_token = "example-token" };
            string projectId = args[1], packageId = args[2], dwgFileId = args[3];

            // Clearing first means only the arguments from index 5 on make up the xref list.
            HostApplication.OpenDrawingXrefs.Clear();
            for (int i = 5; i < args.Length; i++)
            {
                // For example, "..\lib\b.dwg|Resolved|true" gives that path, status Resolved and
                // IsOverlay true, while "x.dwg" alone gives a null status and false; bool.Parse
                // throws FormatException for anything but true or false.
                string[] parts = args[i].Split('|');
                HostApplication.OpenDrawingXrefs.Add(new HostXref
                {
                    PathName = parts[0],
                    Status = parts.Length > 1 ? parts[1] : null,
                    IsOverlay = parts.Length > 2 && bool.Parse(parts[2])
                });
            }

            RefMainDrawData saved = RefRelationManage.SaveRefRelation(args[4], dwgFileId, projectId, packageId);
            // The tests expect null when the drawing file does not exist.
            if (saved == null)
            {
                Console.Error.WriteLine("无法保存图纸的参照关系：" + args[4]);
                return;
            }
            RefRelationManage.UpdateFileIDByFileName(new List<RefMainDrawData> { saved }, projectId, packageId);

            // An empty result means nothing is stored under dwgFileId for this project and
            // package.
            List<RefMainDrawData> entries = new RefRelationManage().GetRefRelation(projectId, packageId, new List<string> { dwgFileId });
            if (entries.Count == 0)
            {
                Console.Error.WriteLine("没有找到图纸的参照关系：" + dwgFileId);
                return;
            }
            RefMainDrawData entry = entries[0];
            RefRelationManage.UpdateFileIdStatus(entry);
            Console.WriteLine(JsonConvert.SerializeObject(entry, Formatting.Indented));
        }
    }
}
