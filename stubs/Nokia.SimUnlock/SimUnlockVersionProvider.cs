// Stand-in for the SIM unlock library's version provider: it names itself by this library.
namespace Nokia.SimUnlock
{
    public static class SimUnlockVersionProvider
    {
        public static bool Shown { get { return true; } }
        public static string Name { get { return typeof(SimUnlockVersionProvider).Assembly.GetName().Name; } }
        public static string Version { get { return typeof(SimUnlockVersionProvider).Assembly.GetName().Version.ToString(); } }
    }
}
