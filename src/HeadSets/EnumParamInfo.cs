using System.Collections.Generic;

namespace HeadSets
{
    /// <summary>
    /// 一覧の適応パラメーター（項目は1から番号付け）、EnumValuesは読み込むまで既定値
    /// A list adaptive parameter (items numbered from 1); EnumValues are the defaults until loaded
    /// </summary>
    public record EnumParamInfo(string CountKey, int DefaultCount, string DefaultValue, string KeyFormat, Dictionary<int, string> DefaultValues, string Tag)
    {
        /// <summary>
        /// Starts as the DefaultValues dictionary itself; HeadSetConfig.Load later assigns a new
        /// dictionary rather than editing it.
        /// </summary>
        public Dictionary<int, string> EnumValues { get; internal set; } = DefaultValues;
    }
}
