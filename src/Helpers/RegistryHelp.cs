using Microsoft.Win32;

namespace Ax5Helpers
{
    public static class RegistryHelp
    {
        public const string AgentKey = @"Software\Talrefen\Ax5";

        public static void SetInstallPath(string path) => SetValue("InstallPath", path);

        public static void SetAgentVersion(string version) => SetValue("AgentVersion", version);

        private static void SetValue(string name, string value)
        {
            LogHelp.Debug($"RegistryHelp.SetValue({name})");
            // CreateSubKey opens the key or creates it under the current user, so the first write
            // works on a fresh profile.
            using (var key = Registry.CurrentUser.CreateSubKey(AgentKey))
                key.SetValue(name, value);
            LogHelp.Debug("\\RegistryHelp.SetValue");
        }
    }
}
