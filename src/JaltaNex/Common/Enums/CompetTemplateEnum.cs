namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 大赛模板（名称保存为 compet.category_id，数值为 compet.templet_id）
    /// </summary>
    public enum CompetTemplateEnum
    {
        /// <summary>
        /// 智慧大赛
        /// </summary>
        Wisdom = 2
    }
}
