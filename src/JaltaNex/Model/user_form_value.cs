/*
 * One user's value for one form item, kept as a string whatever the item.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 用户自定义表单项的值
    /// </summary>
    public class user_form_value
    {
        public long id { get; set; }
        public string user_id { get; set; }
        public long item_id { get; set; }
        public string item_value { get; set; }
    }
}
