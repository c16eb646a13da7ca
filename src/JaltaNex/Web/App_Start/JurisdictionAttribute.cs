/*
 * Defines a class whose only member is an empty public parameterless constructor.
 */
using JaltaNex.BLL;
using JaltaNex.Model;
using System.Web.Mvc;

namespace JaltaNex.Web.App_Start
{
    public class JurisdictionAttribute
    {
        #region 构造函数
        public JurisdictionAttribute() { }
        #endregion
    }
}
