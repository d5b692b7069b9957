/*
 * Holds one package's stored relations, a package ID and a list of drawing entries, and merges
 * batches into that list keyed by dwgFileId.
 */
using System.Collections.Generic;

namespace CDCD_JasonSerielData
{
    /// <summary>
    /// 一个包的参照关系文件
    /// </summary>
    public class DiskRefDrawData
    {
        /// <summary>
        /// 包标示符
        /// </summary>
        public string packageId { get; set; }

        /// <summary>
        /// 图纸的参照关系列表
        /// </summary>
        public List<RefMainDrawData> mainList { get; set; } = new List<RefMainDrawData>();

        /// <summary>
        /// 更新或插入参照关系：同一图纸ID的数据就地替换，否则追加
        /// </summary>
        /// <param name="list"></param>
        public void insertOrUpdateRefRelation(List<RefMainDrawData> list)
        {
            foreach (RefMainDrawData item in list)
            {
                // FindIndex gives the first match or -1. With mainList A,B and a batch A',C the
                // result is A',B,C: A is replaced in place and C is appended. A second item with
                // the same ID in one batch replaces the first.
                int index = mainList.FindIndex(main => main.dwgFileId == item.dwgFileId);
                if (index >= 0)
                {
                    mainList[index] = item;
                }
                else
                {
                    mainList.Add(item);
                }
            }
        }
    }
}
