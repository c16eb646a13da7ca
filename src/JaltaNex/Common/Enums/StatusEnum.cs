using System.ComponentModel;

namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 题目状态（questions.status）；接口只查询已发布（6）的题目
    /// </summary>
    public enum StatusEnum
    {
        /// <summary>
        /// 未提交（后台新建或修改后）
        /// </summary>
        [Description("未提交")]
        Unsubmitted = 1,

        /// <summary>
        /// 已审核（批量审核后）
        /// </summary>
        [Description("已审核")]
        Examined = 3,

        /// <summary>
        /// 未发布
        /// </summary>
        [Description("未发布")]
        Unpublished = 5,

        /// <summary>
        /// 已发布
        /// </summary>
        [Description("已发布")]
        Published = 6
    }
}
