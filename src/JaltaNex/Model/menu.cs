/*
 * One menu entry; AuthCheckAttribute compares MenuId, as text, with its NavName.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 登录服务返回的菜单
    /// </summary>
    public class menu
    {
        public int MenuId { get; set; }
        public int ParentId { get; set; }
        public string MenuName { get; set; }
        public string Url { get; set; }
        public int Sort { get; set; }
        public int Type { get; set; }
    }
}
