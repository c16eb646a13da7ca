/*
 * CRUD for user_form_value keyed by identity id; Add returns the new id.
 */
namespace JaltaNex.BLL
{
    /// <summary>
    /// 用户自定义表单项的值
    /// </summary>
    public class user_form_value : TableBLL<Model.user_form_value>
    {
        public user_form_value() : base("id") { }
    }
}
