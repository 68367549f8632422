/*
 * Holds one annotation per row, tied to a file through FileID. DatabaseOperate reads annotations
 * back by FileID, optionally filtered by Type, and finds the largest AnnID. The Start and End
 * fields mark where a span begins and ends, while the Points, Center and Position fields place
 * drawn or pinned marks on a page.
 */
using System;

using DorriRo.Common;

namespace DorriRo.Database.Models
{
    public class FileAnnotationsInfo
    {
        /// <summary>
        /// Not auto-incremented, so the caller supplies the value; inserting an AnnID that already
        /// exists fails on the primary-key constraint.
        /// </summary>
        [SQLite.PrimaryKeyAttribute]
        public int AnnID { set; get; }
        /// <summary>
        /// Matches FileInfo.FileID; each annotation query filters on it.
        /// </summary>
        public int FileID { set; get; }
        /// <summary>
        ///   获取或设置当前实例的 <see cref="DateTime"/> 值。
        /// </summary>
        public DateTime CreateTime { set; get; }
        public string Author { set; get; }
        /// <summary>
        /// 最近的修改时间
        /// </summary>
        public DateTime LastModTime { set; get; }      
        public int Type { set; get; }  //类型：1-draw 2-textComment 3-textUnderline 4-textDelete 5-voice 6-video
        public int PosOrder { set; get; }
        public string Color { set; get; }
        public float Width { set; get; }
        public int Style { set; get; }

        public int StartObjID { set; get; }  //起始的object标识
        public int StartPageNum { set; get; }
        public int StartObjElemIndex { set; get; }
        public int StartParaIndex { set; get; }
        public int StartElemIndex { set; get; }        
        public int EndObjID { set; get; }
        public int EndPageNum { set; get; }
        public int EndObjElemIndex { set; get; }
        public int EndParaIndex { set; get; }
        public int EndElemIndex { set; get; }
        public string Points { set; get; }   //多个点的坐标
        public int PageNum { set; get; }
        public float CenterX { set; get; }
        public float CenterY { set; get; }
        public float PositionX { set; get; }
        public float PositionY { set; get; }
        public int ParaIndex { set; get; }
        public int ElemIndex { set; get; }
        public string Content { set; get; }

    }
}
