// Stand-in for the feedback survey library's version provider: it names itself by this library.
namespace Nokia.NPS
{
    public static class MPG
    {
        public static bool Shown { get { return true; } }
        public static string Name { get { return typeof(MPG).Assembly.GetName().Name; } }
        public static string Version { get { return typeof(MPG).Assembly.GetName().Version.ToString(); } }
    }
}
