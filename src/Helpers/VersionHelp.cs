namespace Ax5Helpers
{
    public static class VersionHelp
    {
        public static string GetVersion() => "v" + Utilities.GetAssemblyVersion();
    }
}
