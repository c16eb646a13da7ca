namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 考级类型；名称同时是 appSettings 中该级别奖项名称列表的键
    /// </summary>
    public enum ExamTypeEnum
    {
        /// <summary>
        /// 新手考级
        /// </summary>
        NoviceExam = 1,

        /// <summary>
        /// 专业考级
        /// </summary>
        Professional = 2,

        /// <summary>
        /// 高手初级考级
        /// </summary>
        BossBaseExam = 3,

        /// <summary>
        /// 高手考级
        /// </summary>
        BossExam = 4
    }
}
