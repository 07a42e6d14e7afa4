/*
 * Installs and removes an external compiler tool shipped as a .tar.gz package. The archive is
 * unpacked into a fixed CodeSys\ExternalCompileTool folder under Program Files, and its bin
 * folders are added to the machine PATH through EnvironmentVariable. Uninstall deletes that folder
 * if present and strips the recorded PATH entries. PickExternalCompileInfo selects which package
 * entry to install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoPkgManager
{
    public class ExternalCompilerInstall
    {
        static string ExternalPkgFolderName = "ExternalCompilePkg";
        static string ExternalCompileToolFolderName = Path.Combine("CodeSys", "ExternalCompileTool");

        private static string ExternalCompileToolFolderNameTemporary = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ExternalCompileToolFolderName);

        TargzPkgHandle TargzPkg = new TargzPkgHandle();
        EnvironmentVariable EnvironmentHelper = new EnvironmentVariable();

        /// <summary>
        /// Exposes the same handler that the install uses, so callers can subscribe to its
        /// ProgressChanged event before installing.
        /// </summary>
        public TargzPkgHandle TargzPkgHandle { get => TargzPkg; }

        /// <summary>
        /// 安装外部编译工具
        /// </summary>
        /// <param name="filesInfo">包含了安装信息的结构体</param>
        public void InstallExternalCompileTool(FilesInfo filesInfo)
        {
            // An empty file name or a missing package file makes the call return without any
            // changes.
            if (string.IsNullOrEmpty(filesInfo.sFileName) || !File.Exists(filesInfo.sInstallPath))
            {
                return;
            }
            string tempToolPath = ExternalCompileToolFolderNameTemporary;
            string toolPkgPath = filesInfo.sInstallPath;
            TargzPkg.Decompress(toolPkgPath, tempToolPath);

            EnvironmentHelper.SetPathEnvironment(tempToolPath);
        }
        /// <summary>
        /// 卸载外部编译工具
        /// </summary>
        public void UnInstallExternalCompileTool()
        {
            //清理临时文件
            if (Directory.Exists(ExternalCompileToolFolderNameTemporary))
            {
                Directory.Delete(ExternalCompileToolFolderNameTemporary, true);
            }
            //清除环境变量
            EnvironmentVariable envHelper = new EnvironmentVariable();
            envHelper.DeletePathEnvironment();
        }

        /// <summary>
        /// 获取对应的FilesInfo结构体
        /// </summary>
        /// <param name="filesInfos">集合体</param>
        /// <returns>filesInfo结构体</returns>
        public static FilesInfo PickExternalCompileInfo(List<FilesInfo> filesInfos)
        {
            if (filesInfos != null && filesInfos.Count > 0)
            {
                // Keeps .tar.gz entries whose package file sits directly in a folder named exactly
                // ExternalCompilePkg, e.g. D:\pkg\ExternalCompilePkg\tool.tar.gz; the first match
                // wins, and with none the default value is returned.
                var filesInfo = filesInfos.Where(x => x.sFileName.EndsWith(".tar.gz")).Where(x => Path.GetFileName(Path.GetDirectoryName(x.sInstallPath)).Equals(ExternalPkgFolderName));
                if (filesInfo != null && filesInfo.Count() > 0)
                {
                    return filesInfo.FirstOrDefault();
                }
            }
            return default;
        }
    }
}
