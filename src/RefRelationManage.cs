/*
 * Keeps a per-project, per-package JSON file on disk that records, for each drawing id, the
 * drawing's MD5 and the list of drawings it references. Instance methods find the package folder
 * under basePath, read that file into a DiskRefDrawData, merge new entries into it and write it
 * back, taking a backup copy first. Static helpers build a record from the references
 * CADUtil.getXrefList reports and mark each reference path as relative or absolute. For relative
 * references with no id, they ask ProjectModel for ids by file name and save the entries that
 * gained one. Read and write failures show a message box instead of throwing.
 */
using CDCD_JasonSerielData;
using CDCS_Model;
using CDCS_Static;
using CDCS_Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CDCS_JsonFileUtil
{
    public class RefRelationManage
    {
        /// <summary>
        /// Root folder for every package's relation file. It joins the workspace, the local drawing
        /// folder and the area-design folder.
        /// </summary>
        private string basePath;
        /// <summary>
        /// basePath is built once here, so a later change to ApplicationVariable.workSpace does not
        /// reach an instance that already exists.
        /// </summary>
        public RefRelationManage()
        {
            basePath= FileUtil.ToRealDirectory(ApplicationVariable.workSpace) + FileUtil.ToRealDirectory(CommonConstant.LOCAL_DWG_FOLD) + FileUtil.ToRealDirectory(CommonConstant.WORK_SPACE_AREA_DESIGN);
        }
        /// <summary>
        /// 获取参照关系
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="packageId"></param>
        /// <param name="fileIds"></param>
        /// <returns></returns>
        public List<RefMainDrawData> GetRefRelation(string projectId,string packageId,List<string> fileIds)
        {
            // The result keeps the order of fileIds, not the order of the stored list.
            List<RefMainDrawData> list = new List<RefMainDrawData>();
            //取得工作区、包的共通数据
            string path = "";
            string file = "";
            string backFile = "";
            // Only file is used below; path and backFile are filled but not needed here.
            GetBaseInfo(projectId, packageId, ref path, ref file, ref backFile);

            // If reading or parsing fails, the private overload shows a message and returns null,
            // and an empty list is returned.
            DiskRefDrawData data = GetRefRelation(file, packageId);
            if (data == null)
            {
                return list;
            }
            List<RefMainDrawData> allList= data.mainList;
            // A duplicated id in fileIds adds the same stored entry twice. An id with no stored
            // entry adds nothing.
            foreach (string fileId in fileIds)
            {
                // Null or empty ids are skipped before the comparison, so fileId.Equals is never
                // called on null.
                if (fileId == null ||fileId.Length==0)
                {
                    continue;
                }
                foreach (RefMainDrawData allItem in allList)
                {
                    if (fileId.Equals(allItem.dwgFileId))
                    {
                        list.Add(allItem);
                        // Only the first stored entry with a matching dwgFileId is taken for each
                        // requested id.
                        break;
                    }
                }

            }
            return list;
        }

        /// <summary>
        /// 更新或插入参照关系
        /// </summary>
        /// <param name="mainDrawDataList"></param>
        public void insertOrUpdateRefRelation(string projectId, string packageId, List<RefMainDrawData> mainDrawDataList)
        {
            //取得工作区、包的共通数据
            string path= "";
            string file = "";
            string backFile = "";
            // GetBaseInfo also creates the package folder, so the file can be opened below even on
            // first use.
            GetBaseInfo(projectId, packageId, ref path, ref file, ref backFile);


            DiskRefDrawData data = GetRefRelation(file,packageId);
            //文件无法读取时不写入，保留原文档
            if (data == null)
            {
                return;
            }
            // The merge happens on the in-memory copy, so the file on disk is untouched until the
            // write below succeeds.
            data.insertOrUpdateRefRelation(mainDrawDataList);


            FileStream wfs = null;
            StreamWriter writer = null;

            try
            {


                //先删除备份文件
                if (File.Exists(backFile))
                {
                    // The old backup is removed so that the copy below starts from the current
                    // file and not a stale one.
                    FileUtil.DeleteFile(backFile);
                }

                //把原文档备份
                if (File.Exists(file))
                {
                    // On the very first save no file exists yet, so no backup is made and a failed
                    // write has nothing to restore.
                    FileUtil.CopyFile(file, backFile);
                }

                //写JSON文件

                string strJson = JsonConvert.SerializeObject(data, Formatting.Indented);

                // The backup is taken before this stream opens, so if the write fails the previous
                // contents are copied back from the backup file. OpenOrCreate does not truncate, which is
                // why SetLength(0) follows; without it a shorter JSON would leave stale bytes from
                // the old file at the end.
                wfs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                wfs.SetLength(0);
                // UTF8Encoding(false) writes no byte-order mark, which matches the encoding the
                // reader uses.
                writer = new StreamWriter(wfs, new UTF8Encoding(false));
                writer.Write(strJson);
                // Flush pushes the text into the stream while still inside try, so an I/O error
                // here reaches the restore path.
                writer.Flush();

            }

            catch
            {
                //写入失败时关闭文件，用备份恢复原文档
                if (wfs != null)
                {
                    // Close can itself throw on a failing stream. That exception is swallowed so
                    // the restore from the backup still runs.
                    try
                    {
                        wfs.Close();
                    }
                    catch
                    {
                    }
                    // Cleared so the finally block does not close the already-closed stream a
                    // second time.
                    writer = null;
                    // The restore happens only when the stream had been opened. A failure during
                    // the delete, copy or serialization leaves the file as it was.
                    if (File.Exists(backFile))
                    {
                        FileUtil.CopyFile(backFile, file);
                    }
                }
                // The message is shown in every failure case, whether or not a restore took place.
                ShowMsg(MessageConstant.MESSAGE_I_230);
            }
            finally
            {

                // Closing the writer also closes wfs. After a failure the catch has already
                // closed wfs.
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }


        /// <summary>
        /// 依赖关系文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>

        private DiskRefDrawData GetRefRelation(string file,string packageId)
        {
            // Reads the relation file and returns its contents. It returns null only when opening,
            // reading or deserializing throws.
            FileStream rfs = null;
            StreamReader reader = null;
            DiskRefDrawData data=null;

            try
            {
                string jsonStr = "";
                // OpenOrCreate with write access creates an empty file when none exists, so a
                // first read yields a fresh DiskRefDrawData and not an error.
                rfs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                reader = new StreamReader(rfs, new UTF8Encoding(false));

                jsonStr = reader.ReadToEnd();
                // An empty file gets a new object stamped with packageId. For example, a new
                // package "P1" yields an object whose packageId is "P1".
                if (jsonStr != null && jsonStr.Length > 0)
                {
                    data = (DiskRefDrawData)JsonConvert.DeserializeObject(jsonStr, typeof(DiskRefDrawData));
                }
                else
                {
                    data = new DiskRefDrawData();
                    data.packageId = packageId;
                }
            }
            catch
            {
                ShowMsg(MessageConstant.MESSAGE_I_229);
            }
            finally
            {
                if (reader != null)
                {
                    // Closing the reader also closes rfs. If the FileStream constructor threw,
                    // reader is null and nothing needs closing.
                    reader.Close();
                }
            }
            return data;
        }
        /// <summary>
        /// 取得一些共通数据
        /// </summary>
        /// <param name="projectId">项目标示符</param>
        /// <param name="path">存储依赖关系的路径</param>
        /// <param name="file">依赖关系文件名</param>
        /// <param name="backFile">依赖关系文件备份</param>
        private void GetBaseInfo(string projectId,string packageId, ref string path, ref string file, ref string backFile)
        {
            //取得工作区
            path = basePath + FileUtil.ToRealDirectory(projectId) + FileUtil.ToRealDirectory(packageId);
            // The folder is created on every call, so both the read and the write paths can assume
            // it exists.
            FileUtil.CreateFolder(path);

            //取得工作区文件
            file = path + packageId + ".data";

            //取得工作区文件备份
            backFile = path + packageId + "备份.data";
        }

        private void ShowMsg(string Msg)
        {
           // Blocking dialog, so these methods must run where a message box can be shown.
           MessageBox.Show(Msg);
        }
        /// <summary>
        /// Builds one record for dwgFileId from the file's MD5 and the current xref list, saves it,
        /// and returns it. Any exception that escapes returns null; write failures inside
        /// insertOrUpdateRefRelation are only shown as a message and still return the record.
        /// </summary>
        public static RefMainDrawData SaveRefRelation(string fileName,string dwgFileId, string projectID, string packetID)
        {
            try
            {
                //取得图纸MD5
                string md5 = FileUtil.GetFileMD5(fileName);

                List<RefMainDrawData> refInfoList = new List<RefMainDrawData>();
                RefMainDrawData mainInfo = new RefMainDrawData();
                // The record goes into the list before its fields are set; the save below sees the
                // finished object.
                refInfoList.Add(mainInfo);

                //取得图纸MD5
                mainInfo.md5 = md5;
                mainInfo.dwgFileId = dwgFileId;

                RefRelationManage refManage = new RefRelationManage();
                //取得图纸参照列表
                List<RefDrawData> refDrawList = GetRefDrawDataList();
                //检查文件路径是相对的还是非绝对的
                CheckPathType(refDrawList);

                mainInfo.refList = refDrawList;

                refManage.insertOrUpdateRefRelation(projectID, packetID, refInfoList);

                return mainInfo;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Fills missing refDwgFileId values for project-relative references by looking up their
        /// file names on the server, then saves only the main entries that were candidates. Entries
        /// already holding an id, and absolute paths, are left untouched.
        /// </summary>
        public static void UpdateFileIDByFileName(List<RefMainDrawData> refInfoList,string ProjectId,string packageid)
        {
            //没有主数据，无法取得
            if (refInfoList == null)
            {
                return;
            }

            List<RefMainDrawData> needGetIdList = new List<RefMainDrawData>();
            //循环整个参照
            foreach (RefMainDrawData refMainInfo in refInfoList)
            {
                //缺少参照列表，无法进行操作
                List<RefDrawData> RefList = refMainInfo.refList;
                if (RefList == null)
                {
                    continue;
                }

                //循环主数据下的参照列表
                foreach (RefDrawData refItem in RefList)
                {

                    //不是项目内的图纸，不进行处理
                    if (refItem.pathType != RefDrawData.REL_PROECT_PATH)
                    {
                        continue;

                    }

                    //不需要处理
                    if (refItem.refDwgFileId != null && refItem.refDwgFileId.Length != 0)
                    {
                        continue;
                    }

                    //没有Id需要处理
                    needGetIdList.Add(refMainInfo);
                    // One qualifying reference is enough, and break keeps each main entry from
                    // being added more than once.
                    break;
                }
            }

            //没有一个需要修改的，返回
            if (needGetIdList.Count <= 0)
            {
                return;
            }

            //取得需要处理的参照文件名
            List<string> fileList = new List<string>();
            foreach (RefMainDrawData refMainInfo in needGetIdList)
            {
                //列表为null
                List<RefDrawData> list = refMainInfo.refList;
                if (list == null)
                {
                    continue;
                }
                foreach (RefDrawData refItm in list)
                {
                    //不是项目内的图纸，不进行处理
                    if (refItm.pathType != RefDrawData.REL_PROECT_PATH)
                    {
                        continue;

                    }

                    //无法处理
                    if (refItm.refDwgFileId == null || refItm.refDwgFileId.Length == 0)
                    {
                        // The same file name can be added more than once when several drawings
                        // reference it. The lookup receives the list as it is.
                        fileList.Add(refItm.refFileName);
                    }
                }
            }

            //取得参照文件的ID
            bool bNeedSave = false;
            if (fileList.Count > 0)
            {
                List<FileIDandName> fileInfoList = GetFileIdByName(ProjectId, packageid, fileList);

                // For example, if A references ..\b.dwg with no id and the server returns an entry
                // named b.dwg, that reference gets the id, isGetFileId becomes true and bNeedSave
                // becomes true.
                UpdateFileIDByFileName(needGetIdList, fileInfoList, ref bNeedSave);
            }
            //需要保存的情况
            if (bNeedSave)
            {
                
                RefRelationManage manage = new RefRelationManage();
                // Only the candidate entries are passed in. The merge in DiskRefDrawData decides
                // how they combine with the stored list.
                manage.insertOrUpdateRefRelation(ProjectId, packageid, needGetIdList);
            }
        }

        /// <summary>
        /// Fills ids in place on the shared objects. bNeedSave is set to true if any reference got
        /// an id and is never reset to false, so the caller starts it as false.
        /// </summary>
        private static void UpdateFileIDByFileName(List<RefMainDrawData> list, List<FileIDandName> fileInfoList, ref bool bNeedSave)
        {
            foreach (RefMainDrawData refMainInfo in list)
            {
                //列表为null
                List<RefDrawData> refList = refMainInfo.refList;
                if (refList == null)
                {
                    continue;
                }
                foreach (RefDrawData refItm in refList)
                {
                    //不是项目内的图纸，不进行处理
                    if (refItm.pathType != RefDrawData.REL_PROECT_PATH)
                    {
                        continue;

                    }
                    //本地没有Id
                    if (refItm.refDwgFileId == null || refItm.refDwgFileId.Length == 0)
                    {
                        FileIDandName fileInfo = GetFileIDandNameByFileName(refItm.refFileName, fileInfoList);
                        if (fileInfo == null)
                        {
                            // A name the server did not return leaves the reference without an id.
                            // It remains a candidate on the next call.
                            continue;
                        }
                        refItm.isGetFileId = true;
                        refItm.refDwgFileId = fileInfo.dwgFileId;
                        bNeedSave = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first server entry whose dwgFileName equals the given name, comparing with
        /// String.Equals, or null when none matches.
        /// </summary>
        private static FileIDandName GetFileIDandNameByFileName(string fileName, List<FileIDandName> fileInfoList)
        {
            FileIDandName fileInfo = null;
            // Normalized through CommonUtil.objToStr before Equals is called on it.
            fileName = CommonUtil.objToStr(fileName);
            foreach (FileIDandName info in fileInfoList)
            {
                if (fileName.Equals(info.dwgFileName))
                {
                    fileInfo = info;
                    break;
                }

            }
            return fileInfo;
        }

        /// <summary>
        /// Sets pathType from the prefix of refUrl. "..\lib\b.dwg" and ".\b.dwg" are relative;
        /// "C:\x\b.dwg" is absolute, and so is "./b.dwg", since only backslash prefixes are
        /// checked.
        /// </summary>
        private static void CheckPathType(List<RefDrawData> refList)
        {
            if (refList == null)
            {
                //没有参照关系文件
                return;
            }
            //循环列表,取得图纸URL路径是支持段内的还是相对路径
            foreach (RefDrawData refItm in refList)
            {

                // A reference with no URL keeps whatever pathType it already had.
                if (refItm.refUrl == null || refItm.refUrl.Length <= 0)
                {
                    //不能处理
                    continue;
                }
                if (refItm.refUrl.StartsWith(@"..\") || refItm.refUrl.StartsWith(@".\"))
                {
                    refItm.pathType = RefDrawData.REL_PROECT_PATH;

                }
                else
                {
                    refItm.pathType = RefDrawData.ABS_PROECT_PATH;
                }

            }

        }

        /// <summary>
        /// The reverse of the by-name lookup. For each server entry with an id, it sets that id on
        /// the first reference whose refFileName matches exactly.
        /// </summary>
        private static void UpdateFileId(List<FileIDandName> fileInfoList, List<RefDrawData> refList)
        {

            //没有从服务端得到，不用处理
            if (fileInfoList == null || refList == null)
            {
                return;
            }

            foreach (FileIDandName fileInfo in fileInfoList)
            {
                //一般不会出现，但是尽量避免出错
                if (fileInfo == null)
                {
                    continue;
                }
                //服务端没有对应的ID
                if (fileInfo.dwgFileId == null || fileInfo.dwgFileId.Length == 0)
                {
                    continue;
                }

                foreach (RefDrawData refItm in refList)
                {
                    //寻找到对应的参照关系
                    if (fileInfo.dwgFileName.Equals(refItm.refFileName))
                    {
                        refItm.refDwgFileId = fileInfo.dwgFileId;
                        refItm.isGetFileId = true;

                        break;

                    }
                }

            }


        }

        /// <summary>
        /// Asks the server for ids matching the given file names, using the current access token.
        /// </summary>
        private static List<FileIDandName> GetFileIdByName(string projectId, string packageId, List<string> fileNameList)
        {
            
            ProjectModel projectModel = new ProjectModel();
            List<FileIDandName> list = new List<FileIDandName>();
            try
            {
                list = projectModel.GetFileIDByFileName(projectId, packageId, fileNameList, ApplicationVariable.tokenInfo.access_token);
            }
            catch (Exception ex)
            {

                // On failure the error is shown and the empty list created above is returned, so
                // callers find no matches and save nothing.
                MessageBox.Show(ex.ToString());
            }
            return list;
        }

        /// <summary>
        /// Returns one name per reference in list order, duplicates included.
        /// </summary>
        private static List<string> GetRefFileNameList(List<RefDrawData> refList)
        {
            List<string> outList = new List<string>();
            foreach (RefDrawData data in refList)
            {
                outList.Add(data.refFileName);
            }
            return outList;
        }

        /// <summary>
        /// Turns each xref from CADUtil into a RefDrawData with its URL, file name from that URL,
        /// status and overlay flag. pathType and refDwgFileId stay unset here; CheckPathType and
        /// the id lookup fill them later.
        /// </summary>
        private static List<RefDrawData> GetRefDrawDataList()
        {
            List<RefDrawData> refDrawList = new List<RefDrawData>();
            //循环引用对象
            List<XrefData> xrefDataList = CADUtil.getXrefList();
            foreach (XrefData xrefData in xrefDataList)
            {
                RefDrawData refItm = new RefDrawData();

                refItm.refUrl = xrefData.xrefPathName;
                refItm.refFileName = FileUtil.GetFileName(refItm.refUrl);
                refItm.refStatus = xrefData.xrefStatus;
                refItm.overlay = xrefData.overlay;
                refDrawList.Add(refItm);
            }

            return refDrawList;

        }

        /// <summary>
        /// Sets isGetFileId to true on every reference that already has a non-empty id. It never
        /// sets it back to false, and a null record or list is ignored.
        /// </summary>
        public static void UpdateFileIdStatus(RefMainDrawData data)
        {
            if (data!=null)
            {
                List<RefDrawData> list = data.refList;
                if (list!= null)
                {
                    foreach (RefDrawData refDraw in list)
                    {
                        if (refDraw.refDwgFileId!=null&&refDraw.refDwgFileId.Length>0)
                        {
                            refDraw.isGetFileId = true;
                        }
                    }
                }
            }
        }
    }
}
