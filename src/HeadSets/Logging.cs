using System.Diagnostics;

namespace HeadSets
{
    public static class Logging
    {
        /// <summary>
        /// タグ付きで一行トレースする（出力先はホストのリスナー）
        /// Traces one line under the tag (the host's listeners choose where)
        /// </summary>
        public static void WriteTrace(string tag, string message) => Trace.WriteLine(message, tag);
    }
}
