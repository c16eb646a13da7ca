/*
 * Reads OrgId, OrgName, Status and Expiry from library for a caller-supplied condition;
 * GetLibOrgName runs the same query.
 */
using System.Data;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 机构（平台的客户）：OrgId, OrgName, Status, Expiry（服务到期时间）
    /// </summary>
    public class library
    {
        public DataTable GetLibOrgName(string strWhere)
        {
            return GetLibraryDatas(strWhere);
        }

        public DataTable GetLibraryDatas(string strWhere)
        {
            // The condition must be non-empty, because where is always emitted.
            return DbHelperSQL.Query("select OrgId,OrgName,Status,Expiry from library where " + strWhere).Tables[0];
        }
    }
}
