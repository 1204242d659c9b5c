/*
 * Plain data holders for saved custom commands, marked for XML serialization when kept in
 * application settings, with ZallaRo and non-ZallaRo commands in separate lists.
 */
using System.Collections.Generic;
using System.Configuration;

namespace mdaTool.pop
{
    /// <summary>
    /// 自定義指令清單內容
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class SavedFuncs
    {
        /// <summary>
        /// ZallaRo 投影機自定義指令
        /// </summary>
        public List<SavedFunc> ZallaRoFuncs { get; set; }

        /// <summary>
        /// 非 ZallaRo 投影機自定義指令
        /// </summary>
        public List<SavedFunc> NonZallaRoFuncs { get; set; }

        /// <summary>
        /// The lists are not created here and stay null until assigned.
        /// </summary>
        public SavedFuncs()
        {
        }
    }

    public class SavedFunc
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public int Port { get; set; }
        public int FuncNum { get; set; }
        public bool IsZallaRo { get; set; }

        public SavedFunc()
        {

        }
    }
}
