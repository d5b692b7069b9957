/*
 * Copies each xref of the open drawing from HostApplication.OpenDrawingXrefs into a new XrefData
 * with the same path, status and overlay flag, in the same order.
 */
using CadHost;
using System.Collections.Generic;

namespace CDCS_Util
{
    /// <summary>
    /// CAD工具
    /// </summary>
    public static class CADUtil
    {
        /// <summary>
        /// 取得CAD中打开的图纸的外部参照列表
        /// </summary>
        public static List<XrefData> getXrefList()
        {
            List<XrefData> list = new List<XrefData>();
            foreach (HostXref xref in HostApplication.OpenDrawingXrefs)
            {
                list.Add(new XrefData { xrefPathName = xref.PathName, xrefStatus = xref.Status, overlay = xref.IsOverlay });
            }
            return list;
        }
    }
}
