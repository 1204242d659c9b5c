/*
 * Holds the list of apps kept for sending to a device again, each with its package name, version,
 * display name, description and file name, for whichever code fills and reads it.
 */
using System.Collections.Generic;

namespace mdaTool.actionbar
{
    /// <summary>APP再転送に使うAPP情報管理</summary>
    public class APPInfoSetting
    {
        /// <summary>
        /// APP情報共通クラス
        /// </summary>
        public class APPInfo
        {
            /// <summary>パッケージ名</summary>
            public string PackageName { get; set; }
            /// <summary>APKの詳細バージョン情報</summary>
            public string Version { get; set; }
            /// <summary>アプリケーション名称</summary>
            public string AppName { get; set; }
            /// <summary>説明</summary>
            public string Description { get; set; }
            /// <summary>ファイル名(パッケージ名_詳細バージョン情報_aks拡張子)</summary>
            public string FileName { get; set; }
        }

        /// <summary>
        /// Starts as null, not empty, so a reader must check for null or assign a list before
        /// adding to it.
        /// </summary>
        public List<APPInfo> APPInfoList { get; set; } = null;
    }
}
