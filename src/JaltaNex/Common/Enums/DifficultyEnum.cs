namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 题目难度（questions.star_level 保存数值）
    /// </summary>
    public enum DifficultyEnum
    {
        /// <summary>
        /// 入门
        /// </summary>
        入门 = 1,

        /// <summary>
        /// 简单
        /// </summary>
        简单 = 2,

        /// <summary>
        /// 正常
        /// </summary>
        正常 = 3,

        /// <summary>
        /// 困难
        /// </summary>
        困难 = 4,

        /// <summary>
        /// 专业
        /// </summary>
        专业 = 5
    }
}
