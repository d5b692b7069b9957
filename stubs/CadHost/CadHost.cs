// CAD程序的替身（stand-in for the CAD program）：CAD程序在这里无法取得。
// 它只保存打开的图纸的外部参照（路径、状态、是否覆盖），按宿主给出的原样保存。
using System.Collections.Generic;

namespace CadHost
{
    /// <summary>
    /// 一个外部参照
    /// </summary>
    public class HostXref
    {
        public string PathName { get; set; }

        public string Status { get; set; }

        public bool IsOverlay { get; set; }
    }

    /// <summary>
    /// CAD程序
    /// </summary>
    public static class HostApplication
    {
        /// <summary>
        /// 打开的图纸的外部参照
        /// </summary>
        public static List<HostXref> OpenDrawingXrefs = new List<HostXref>();
    }
}
