using System.ComponentModel;

namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 题型（questions.type_enum 按名称保存）
    /// </summary>
    public enum ProblemTypeEnum
    {
        /// <summary>
        /// 选择题
        /// </summary>
        [Description("选择题")]
        选择题 = 1,

        /// <summary>
        /// 是非题
        /// </summary>
        [Description("是非题")]
        是非题 = 2,

        /// <summary>
        /// 连线题
        /// </summary>
        [Description("连线题")]
        连线题 = 3,

        /// <summary>
        /// 填空题
        /// </summary>
        [Description("填空题")]
        填空题 = 4
    }
}
