/*
 * Carries one install flag, fixed at construction.
 */
using System;
namespace AutoPkgManager
{
    public class InstallEventArgs
    {
        public InstallEventArgs(bool bInstall)
        {
            bInstallFlag = bInstall;
        }
        public Boolean bInstallFlag { get; private set; }
    }
}
