/*
 * Creates Windows .lnk shortcuts through the Windows Script Host COM object, both on the desktop
 * and in the all-users Start menu folder Programs\Braneza Control\InoProShop, and reads a
 * shortcut's target the same way. CreateShortcut(sCommonFolder, ...) builds a launch command for
 * InoProShop.exe with a profile argument and places it in both locations. On uninstall,
 * DeleteShortcut scans both desktops for a shortcut named AutoShop, unpins it from the taskbar
 * through Shell32 verbs and deletes it. It then removes the Start menu entry for the given
 * software name.
 */
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using System;
using Shell32;
using Braneza.InoPro.InoLog;


namespace AutoPkgManager
{
    public class ShortcutHelper
    {
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="sCommonFolder">AutoShop公共ToolsMgr路径</param>
        /// <param name="strSoftwareName">软件名 如PLCConfiguratorV02.04.03.00</param>
        /// <param name="strProfileName">Profile名称</param>
        public static void CreateShortcut(string sCommonFolder, string strSoftwareName, string strProfileName)
        {
            string targetPath = sCommonFolder + "\\InoProShop.exe";

            // Quotes the profile name so names with spaces survive, e.g. profile V1 (x) gives
            // --profile="V1 (x)".
            string argmentxs = "--profile=\"" + strProfileName + "\"";

            // The executable itself serves as the icon source for both shortcuts.
            CreateShortcutOnDesktop(strSoftwareName, targetPath, argmentxs, "InoProShop Programming Platform", targetPath);

            CreateQuickStart(strSoftwareName, targetPath, argmentxs, "InoProShop Programming Platform", targetPath);
        }

        /// <summary>
        /// 生成指定路径下的快捷方式
        /// </summary>
        /// <param name="directory">快捷方式生成位置</param>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">快捷方式指向的文件路径</param>
        /// <param name="description">快捷方式描述</param>
        /// <param name="iconLocation">快捷方式图标指向的文件路径</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,string sArguments=null,
                                          string description = null, string iconLocation = null)
        {
            // The folder is created first because saving a shortcut into a missing folder fails.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            WshShell shell = new WshShell();
            // Nothing is written until Save; an existing .lnk at this path is loaded and then
            // overwritten.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);//创建快捷方式对象
            shortcut.TargetPath = targetPath;//指定目标路径
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);//设置起始位置
            // 1 is the WSH value for a normal window.
            shortcut.WindowStyle = 1;//设置窗体状态
            shortcut.Arguments = sArguments;//设置参数传程序参数
            shortcut.Description = description;//设置备注
            // A blank icon path falls back to the target file.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;//设置图标路径
            shortcut.Save();//保存快捷方式
        }

        /// <summary>
        /// 获取快捷方式指向的文件路径
        /// </summary>
        /// <param name="directory">快捷方式所在路径</param>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <returns></returns>
        public static string GetShortcutTarget(string directory, string shortcutName)
        {
            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            WshShell shell = new WshShell();
            // CreateShortcut only loads or prepares the object and writes nothing, so reading a
            // target this way leaves the file untouched.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            if (shortcut == null)
            {
                return string.Empty;
            }

            return shortcut.TargetPath;
        }

        /// <summary>
        /// 生成桌面快捷方式
        /// </summary>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">快捷方式文件路径</param>
        /// <param name="description">快捷方式描述</param>
        /// <param name="iconLocation">快捷方式图标指向的文件路径</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string sArguments = null,
                                          string description = null, string iconLocation = null)
        {
            // DesktopDirectory is the current user's desktop folder.
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName, targetPath, sArguments, description, iconLocation);
        }

        /// <summary>
        /// 获取桌面快捷方式指向的文件路径
        /// </summary>
        /// <param name="shortcutName">快捷方式名</param>
        /// <returns></returns>
        public static string GetShortcutTarget(string shortcutName)
        {
            return GetShortcutTarget(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName);
        }
        /// <summary>
        /// 生成开始菜单默认快捷方式
        /// </summary>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">快捷方式文件路径</param>
        /// <param name="description">快捷方式描述</param>
        /// <param name="iconLocation">快捷方式图标指向的文件路径</param>
        public static void CreateQuickStart(string shortcutName, string targetPath, string sArguments = null,
                                    string description = null, string iconLocation = null)
        {
            // CommonStartMenu is the all-users Start menu, so the shortcut is shared by every
            // account.
            string branezaDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + "\\Programs\\Braneza Control\\InoProShop";
            CreateShortcut(branezaDirectory, shortcutName, targetPath, sArguments, description, iconLocation);
        }

        public static void DeleteQuickStartFromStartMenu(string shortcutName)
        {
            // The name must already include .lnk; DeleteShortcut passes the software name plus
            // that extension.
            string quickStartLnkPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + "\\Programs\\Braneza Control\\InoProShop\\" + shortcutName;
            if (System.IO.File.Exists(quickStartLnkPath))
            {
                System.IO.File.Delete(quickStartLnkPath);
            }
        }

        //解锁软件
        public static void LockApp(string strpath, bool isLock = false)
        {

            try
            {
                var shell = new Shell32.Shell();
                var folder = shell.NameSpace(Path.GetDirectoryName(strpath));
                var folderItem = folder.ParseName(Path.GetFileName(strpath));
                // set it true for lock otherwiser false
                string sFix = isLock ? "固定到任务栏(&K)" : "从任务栏取消固定(&K)";
                // Verbs are matched by their displayed menu text, so only a shell showing these
                // exact Chinese captions triggers the pin or unpin; any COM error is swallowed by
                // the empty catch.
                foreach (FolderItemVerb item in folderItem.Verbs())
                {
                    if (item.Name == sFix)
                    {
                        item.DoIt();
                    }
                }
            }
            catch
            { }

        }

        /// <summary>
        /// 卸载时，删除软件对应的快捷方式
        /// </summary>
        /// <param name="sDelSoftWareName">卸载的软件名称</param>
        public static void DeleteShortcut(string sDelSoftWareName,string str3SVer)
        {
            string sAllUsersDesktopFolderPath = Common.GetAllUsersDesktopFolderPath();
            string sUserDesktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Only top-level entries are listed; subfolders of the desktop are not searched.
            string[] sAllUserPath = Directory.GetFileSystemEntries(sAllUsersDesktopFolderPath);
            string[] sUserPath = Directory.GetFileSystemEntries(sUserDesktopFolderPath);
            // Entries from the all-users desktop and the current user's desktop are checked
            // together.
            foreach (var sItem in sAllUserPath.Concat(sUserPath).ToArray())
            {
                string sTmp = "";
                // 判断是否以.lnk结尾
                int nIndex = sItem.IndexOf(".lnk");
                int nFileIndex = sItem.IndexOf("AutoShop");
                // Example: C:\Users\Public\Desktop\AutoShop.lnk loses .lnk and its last segment
                // AutoShop matches. The folder C:\Users\Public\Desktop and the name AutoShop are
                // then split off to read the target.
                if (nIndex != -1)
                {
                    // 获取快捷方式的名称
                    string softwarename = sItem.Remove(nIndex);
                    if (string.Equals(softwarename.Substring(softwarename.LastIndexOf("\\") + 1), "AutoShop"))
                    {
                        // 获取快捷方式指向的文件，只删除指向AutoShop程序的快捷方式，以避免与3S冲突                        
                        int n = softwarename.LastIndexOf("\\");
                        string sFstName = softwarename.Remove(n);
                        softwarename = softwarename.Substring(n + 1);
                        sTmp = GetShortcutTarget(sFstName, softwarename);
                        // Only a shortcut whose target file is the AutoShop program is removed, and
                        // it is unpinned before the file is deleted.
                        if (!String.IsNullOrEmpty(sTmp) && Path.GetFileName(sTmp).IndexOf("AutoShop", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            LockApp(sItem, false);
                            System.IO.File.Delete(sItem);
                        }
                    }
                }
            }

            // After deletion the desktop is refreshed, then the Start menu shortcut named after
            // the removed software is deleted.
            DeskRefresh.DeskRef();
            DeleteQuickStartFromStartMenu(sDelSoftWareName + ".lnk");
        }
    }
}
