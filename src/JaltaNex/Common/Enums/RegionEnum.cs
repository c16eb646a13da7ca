namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 大赛地区限制（compet.region_limit 保存数值，下拉框文字取名称）
    /// </summary>
    public enum RegionEnum
    {
        /// <summary>
        /// 不限地区
        /// </summary>
        不限 = 0,

        /// <summary>
        /// 限本省
        /// </summary>
        本省 = 1,

        /// <summary>
        /// 限本市
        /// </summary>
        本市 = 2,

        /// <summary>
        /// 限本区县
        /// </summary>
        本区县 = 3
    }
}
