using System.ComponentModel;

namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 考级机构（下拉框：文字取 Description，值取名称）
    /// </summary>
    public enum ExamAdmitEnum
    {
        /// <summary>
        /// 图书馆
        /// </summary>
        [Description("图书馆")]
        Library = 1,

        /// <summary>
        /// 学校
        /// </summary>
        [Description("学校")]
        School = 2,

        /// <summary>
        /// 其他机构
        /// </summary>
        [Description("其他机构")]
        Other = 9
    }
}
