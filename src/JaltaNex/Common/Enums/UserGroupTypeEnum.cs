namespace JaltaNex.Common.Enums
{
    /// <summary>
    /// 用户类型（users.user_type 按名称保存）
    /// </summary>
    public enum UserGroupTypeEnum
    {
        /// <summary>
        /// 学生（含机器人账号）
        /// </summary>
        Student = 2
    }
}
