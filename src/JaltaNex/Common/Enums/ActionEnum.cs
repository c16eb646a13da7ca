using System.ComponentModel;

namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 操作类型（日志中按名称保存，显示时取 Description）
    /// </summary>
    public enum ActionEnum
    {
        /// <summary>
        /// 添加
        /// </summary>
        [Description("添加")]
        Add = 1,

        /// <summary>
        /// 编辑
        /// </summary>
        [Description("编辑")]
        Edit = 2,

        /// <summary>
        /// 修改
        /// </summary>
        [Description("修改")]
        Update = 3,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete = 4,

        /// <summary>
        /// 取消/还原（大赛）
        /// </summary>
        [Description("取消/还原")]
        Cancle = 5,

        /// <summary>
        /// 删除（系统日志）
        /// </summary>
        [Description("删除")]
        删除 = 6,

        /// <summary>
        /// 退出系统
        /// </summary>
        [Description("退出系统")]
        退出系统 = 7
    }
}
