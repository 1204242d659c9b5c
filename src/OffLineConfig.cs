/*
 * Keeps per-device offline settings, each a UniqueID, Flag and Payload string, in an observable
 * list and mirrors them to the application settings, stored as XML under OFFLineSetting.
 * LoadOffLineSetting replaces the list with copies of the stored entries. UpdateOffLineSettings
 * drops entries whose UniqueID no longer belongs to any leaf node in the main window's tree.
 * SaveOffLineSettings writes back either the whole list or one flag's entries and persists them,
 * while CleanOffLineSettings removes one flag's entries from storage only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool
{
    public class OffLineConfig
    {
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class OFFLineSettings
        {
            public List<OFFLineSetting> SettingList { get; set; }
        }

        public class OFFLineSetting
        {
            public string UniqueID { get; set; }
            public string Flag { get; set; }
            public string Payload { get; set; }
        }

        public ObservableCollection<OFFLineSetting> OffLineSettingList { get; set; } = new ObservableCollection<OFFLineSetting>();

        public void LoadOffLineSetting()
        {
            try
            {
                Util.Log($"Load Offline Setting");

                // Cleared first so that loading twice does not duplicate entries; if the stored
                // list is absent, the list stays empty.
                OffLineSettingList.Clear();

                var offlineSetting = Properties.Settings.Default;

                if (offlineSetting.OFFLineSetting != null)
                {
                    var settingList = offlineSetting.OFFLineSetting.SettingList;
                    if (settingList == null) return;

                    // Aggregate works as a loop that appends a fresh copy of each stored entry, so
                    // edits to the in-memory list do not touch stored objects until a save.
                    settingList.Aggregate(OffLineSettingList, (offLineList, setting) => 
                    {
                        Util.Log("setting UniqueID="+setting.UniqueID + " Flag="+setting.Flag+ " payload=" + setting.Payload);
                        var pd = new OFFLineSetting() { UniqueID = setting.UniqueID, Flag = setting.Flag, Payload = setting.Payload };
                        offLineList.Add(pd);
                        return offLineList;
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log($"LoadOffLineSetting Exception:" + ex.Message);
            }
        }

        public void UpdateOffLineSettings()
        {
            var root = Util.MainWindow.root;

            // Each tree item's Tag is read as an MDATreeNode, and only leaves count. Matching is
            // by UniqueId, which is the serial or the colon-less MAC. Nothing here catches
            // exceptions, so they reach the caller.
            var mdaNodes = MainWindow.FindVisualChildren<TreeViewItem>(root)
                .Select((TreeViewItem treeNode) =>
                {
                    return (MDATreeNode)treeNode.Tag;
                })
                .Where(mdaNode => mdaNode.nodeClass == "leaf")
                .ToList();

            // Iterates over a copy, because removing from the collection being enumerated would
            // throw InvalidOperationException.
            foreach (var setting in OffLineSettingList.ToList())
            {
                var isExist = mdaNodes.Any(node => node.UniqueId == setting.UniqueID);
                if (!isExist)
                {
                    OffLineSettingList.Remove(setting);
                }
            }
        }

        public void SaveOffLineSettings(string flag = "all")
        {
            try
            {
                var settings = Properties.Settings.Default;

                if (settings.OFFLineSetting == null)
                {
                    settings.OFFLineSetting = new OFFLineSettings();
                    settings.OFFLineSetting.SettingList = new List<OFFLineSetting>();
                }

                // With "all", the stored list is rebuilt from the whole in-memory list. With any
                // other flag, only stored entries of that flag are replaced: stored {A:x, B:y}
                // plus in-memory {A:x, C:x}, saved with "x", gives {B:y, A:x, C:x}.
                if (flag == "all")
                {
                    Util.Log($"SaveOffLineSettings all");
                    settings.OFFLineSetting.SettingList?.Clear();
                }
                else
                {
                    Util.Log($"SaveOffLineSettings flag:"+ flag);
                    settings.OFFLineSetting.SettingList?.RemoveAll(item => item.Flag == flag);
                }

                List<OFFLineSetting> updateOfflineSettings;

                if (flag == "all")
                    updateOfflineSettings = OffLineSettingList.ToList();
                else
                    updateOfflineSettings = OffLineSettingList.Where(item => item.Flag == flag).ToList();

                foreach (var setting in updateOfflineSettings)
                {
                    // New objects are stored, so the settings list and the in-memory list do not
                    // share entries.
                    var pd = new OFFLineSetting();
                    pd.UniqueID = setting.UniqueID;
                    pd.Flag = setting.Flag;
                    pd.Payload = setting.Payload;

                    settings.OFFLineSetting.SettingList.Add(pd);
                }

                Properties.Settings.Default.Save();
            }
            catch(Exception ex)
            {
                Util.Log($"SaveOffLineSettings Exception:" + ex.Message);
            }
        }

        public void CleanOffLineSettings(string flag)
        {
            try
            {
                Util.Log($"CleanOffLineSettings");

                var settings = Properties.Settings.Default;

                if (settings.OFFLineSetting != null)
                {
                    Util.Log($"CleanOffLineSettings flag:" + flag);

                    // Only the stored settings change; OffLineSettingList keeps its entries, so a
                    // later save with "all" or this flag writes them back.
                    settings.OFFLineSetting.SettingList?.RemoveAll(item => item.Flag == flag);

                    Properties.Settings.Default.Save();
                }
            }
            catch(Exception ex)
            {
                Util.Log($"CleanOffLineSettings Exception:" + ex.Message);
            }
        }
    }
}
