/*
 * Keeps the machine-wide PATH in step with the cross-compiler folders recorded under
 * HKLM\software\InoproShop\CppCompile. Both public methods first load the recorded folders into
 * the shared static dictionary and strip each one from PATH. SetPathEnvironment then appends the
 * folders under a new root and records them again, so a second install replaces the earlier
 * entries instead of adding duplicates.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace AutoPkgManager
{
    /// <summary>
    /// 环境变量操作
    /// </summary>
    public class EnvironmentVariable
    {
        /// <summary>
        /// Static, so every instance shares the last values read. Keys are BinDir and OptDir, and
        /// values are the folder paths read back from the registry.
        /// </summary>
        public static Dictionary<string, string> PathVariableNames = new Dictionary<string, string>();
        static string BinDirName = "BinDir";
        static string OptDirName = "OptDir";
        static string BinDir = Path.Combine("inoplc-x86_64-crosstool", "bin");
        static string OptDir = Path.Combine("inoplc-x86_64-crosstool", "opt", "x86_64-inoplc-linux-gnu", "bin");
        static string RegestryPosition = @"software\InoproShop\CppCompile";
        /// <summary>
        /// Paired by index with DirList: entry i names the registry value that records folder i.
        /// </summary>
        List<string> DirNameList = new List<string> {  BinDirName, OptDirName };
        List<string> DirList = new List<string> { BinDir, OptDir };

        public EnvironmentVariable()
        {
        }
        /// <summary>
        /// 删除Path环境变量
        /// </summary>
        public void DeletePathEnvironment()
        {
            InitialRegestry();
            string path = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Machine);
            foreach (var item in PathVariableNames)
            {
                if (!string.IsNullOrEmpty(item.Value))
                    path = path.Replace(";" + item.Value, "");
            }
            Environment.SetEnvironmentVariable("path", path, EnvironmentVariableTarget.Machine);
        }

        /// <summary>
        /// 设置Path环境变量
        /// </summary>
        public void SetPathEnvironment(string targetPath)
        {
            InitialRegestry();
            string path = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Machine);
            foreach (var item in PathVariableNames)
            {
                if (!string.IsNullOrEmpty(item.Value))
                    path = path.Replace(";" + item.Value, "");
            }
            int index = 0;
            // Opening for write relies on InitialRegestry having created the key above, because
            // OpenSubKey returns null for a missing key.
            var localRegestry = Registry.LocalMachine.OpenSubKey(RegestryPosition, true);
            for (; index < DirNameList.Count; index++)
            {
                // Example: targetPath C:\Tools gives C:\Tools\inoplc-x86_64-crosstool\bin, which
                // is written to value BinDir and appended to PATH as
                // ";C:\Tools\inoplc-x86_64-crosstool\bin".
                string binDir = Path.Combine(targetPath, DirList[index]);
                localRegestry.SetValue(DirNameList[index], binDir);
                path += ";" + binDir;
            }
            localRegestry.Close();
            Environment.SetEnvironmentVariable("path", path, EnvironmentVariableTarget.Machine);
        }

        /// <summary>
        /// 配置注册表
        /// </summary>
        private void InitialRegestry()
        {
            var localRegedit = Registry.LocalMachine.CreateSubKey(RegestryPosition);
            foreach (var item in DirNameList)
            {
                object obj = localRegedit.GetValue(item);
                if (obj != null)
                {
                    PathVariableNames[item] = obj.ToString();
                }
            }
        }
    }
}
