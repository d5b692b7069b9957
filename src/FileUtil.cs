/*
 * Thin static wrappers over System.IO and MD5 for folder names, copying, deleting, hashing and
 * taking the file name from a path.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace CDCS_Util
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// 文件夹名以一个目录分隔符结尾
        /// </summary>
        public static string ToRealDirectory(string directory)
        {
            // Any run of trailing slashes or backslashes is cut, then exactly one platform
            // separator is added, so "C:\dir\\" becomes "C:\dir\" on Windows; an empty string
            // becomes the separator alone.
            return directory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public static void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public static void DeleteFile(string file)
        {
            File.Delete(file);
        }

        /// <summary>
        /// 复制文件，覆盖已有文件
        /// </summary>
        public static void CopyFile(string sourceFile, string destFile)
        {
            File.Copy(sourceFile, destFile, true);
        }

        /// <summary>
        /// 取得文件MD5（十六进制小写）
        /// </summary>
        public static string GetFileMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(fileName))
            {
                // BitConverter gives dash-separated uppercase pairs; removing the dashes and
                // lowering gives 32 hex characters, for example "abc" hashes to
                // 900150983cd24fb0d6963f7d28e17f72.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// 取得最后一个“\”或“/”之后的文件名
        /// </summary>
        public static string GetFileName(string path)
        {
            // With no separator LastIndexOfAny returns -1, so the whole string is kept;
            // "..\lib\b.dwg" gives "b.dwg", and a path ending in a separator gives "".
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }
    }
}
