/*
 * Keeps list parameters in <tag>.ini beside the executable. Load fills a parameter's EnumValues
 * from the file, item by item falling back to its defaults, and records it. Write then rewrites
 * the whole file from every parameter recorded under that tag, so Load must come first and keys of
 * unrecorded parameters are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HeadSets
{
    /// <summary>
    /// 適応パラメーターを設定ファイル（実行ディレクトリの &lt;tag&gt;.ini、key=value）から読み書きする
    /// Reads and writes adaptive parameters in the settings file (&lt;tag&gt;.ini in the base directory, key=value)
    /// </summary>
    public static class HeadSetConfig
    {
        private static readonly Dictionary<(string, string), EnumParamInfo> Loaded = new Dictionary<(string, string), EnumParamInfo>();

        public static void Load(ref EnumParamInfo param)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath(param.Tag)))
            {
                // Splits at the first '=' only, skips lines without one and trims both sides; a
                // repeated key keeps its last value.
                foreach (var pair in File.ReadAllLines(FilePath(param.Tag)).Select(line => line.Split('=', 2)).Where(pair => pair.Length == 2))
                {
                    values[pair[0].Trim()] = pair[1].Trim();
                }
            }

            var info = param;
            // NumberStyles.None accepts plain digits only, so a sign or text such as "two" falls
            // back to DefaultCount; 0 gives an empty list.
            var count = values.TryGetValue(info.CountKey, out var text) && int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : info.DefaultCount;
            // Item n takes the file's value, else DefaultValues[n], else DefaultValue; e.g. count
            // 2 with only VID2=0B0E in the file gives 047F, 0B0E in the tests.
            info.EnumValues = Enumerable.Range(1, count).ToDictionary(n => n, n => values.TryGetValue(ItemKey(info, n), out var value) ? value : info.DefaultValues.TryGetValue(n, out value) ? value : info.DefaultValue);
            Loaded[(info.Tag, info.CountKey)] = info;
        }

        public static void Write(string tag)
        {
            var lines = Loaded.Values.Where(info => info.Tag == tag).SelectMany(info => info.EnumValues.Select(item => $"{ItemKey(info, item.Key)}={item.Value}").Prepend($"{info.CountKey}={info.EnumValues.Count}"));
            File.WriteAllLines(FilePath(tag), lines);
        }

        private static string FilePath(string tag) => Path.Combine(AppContext.BaseDirectory, tag + ".ini");

        private static string ItemKey(EnumParamInfo info, int number) => string.Format(CultureInfo.InvariantCulture, info.KeyFormat, number);
    }
}
