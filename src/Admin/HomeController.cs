/*
 * Handles the admin shell: login through an external account API, logout logging, navigation menus
 * built from the menus stored at login, and two static NPOI helpers that move data between Excel
 * sheets and DataTables. CheckLogin fills Session["SessionManagerInfo"] with a dictionary holding
 * Id, AdminId, AdminType, AuthMenu, RoleName and OrgId. GetNavigation, GetLowerLevel and
 * Cancellation read that dictionary, and Cancellation replaces it with an empty string.
 * GetNavigation returns the top-level menus, and GetLowerLevel asks SonNavigation for the tree
 * under one of them. The Excel helpers share no state with the actions.
 */
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace JaltaNex.Web.Controllers.Admin
{
    public class HomeController : Controller
    {
        // GET: Home
        public ActionResult Index()
        {
            return View();
        }
        
        private void arrrandom(ref string[] arr)
        {
            Random r = new Random();
            int rand = 0, len = 0;
            String temp = "";
            len = arr.Length;

            for (int i = 0; i < len; i++)
            {
                rand = r.Next(0, 4);
                if (rand != i)
                {
                    temp = arr[i];
                    arr[i] = arr[rand];
                    arr[rand] = temp;
                }
            }
        }
        /// <summary>
        /// 从Excel中获取数据
        /// </summary>
        /// <param name="strFileName">excel文档路径</param>
        /// <param name="rowIndex">从第几行开始</param>
        /// <returns></returns>
        public static DataTable Import(string strFileName, int rowIndex)
        {
            // Reads only the first sheet. The column count starts from the header row and grows
            // when a data row has more cells. Rows whose values are all null or whitespace are
            // dropped.
            DataTable dt = new DataTable();
            IWorkbook book;
            using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
            {
                // The file stream is closed as soon as the workbook is created, and everything
                // after works on book alone.
                book = WorkbookFactory.Create(fs);
            }
            ISheet sheet = book.GetSheetAt(0);
            //表头  
            IRow header = sheet.GetRow(0);
            if (header != null)
            {
                // LastCellNum is one past the last cell index, so a header with cells A to C gives
                // COL_0, COL_1 and COL_2. Column names never carry the header text.
                for (int j = header.LastCellNum, i = 0; i < j; i++)
                {
                    dt.Columns.Add("COL_" + i);
                }
            }
            //数据  
            for (int i = sheet.FirstRowNum + rowIndex; i <= sheet.LastRowNum; i++)
            {
                // Rows start at FirstRowNum + rowIndex, so with the header in row 0, rowIndex 1
                // skips it and rowIndex 0 imports it as data. A null row from GetRow counts as
                // empty and is skipped.
                IRow row = sheet.GetRow(i);
                //判断是否是空行  
                bool IsNull = true;
                object[] arr = null;
                if (row != null)
                {
                    arr = new object[row.LastCellNum];
                    // A row longer than the table adds COL_n columns until it fits, so later rows
                    // can be wider than earlier ones.
                    while (dt.Columns.Count < arr.Length)
                    {
                        dt.Columns.Add("COL_" + dt.Columns.Count);
                    }
                    // Positions before FirstCellNum and missing cells stay null in arr.
                    for (int j = row.FirstCellNum; j < row.LastCellNum; j++)
                    {
                        if (row.GetCell(j) != null)
                        {
                            switch (row.GetCell(j).CellType)
                            {
                                case CellType.Numeric:
                                    // Date-formatted numbers become "yyyy-MM-dd" strings, which
                                    // drops the time. Other numbers stay as double.
                                    if (DateUtil.IsCellDateFormatted(row.GetCell(j)))
                                    {
                                        //日期型，格式化为字符串
                                        arr[j] = row.GetCell(j).DateCellValue.ToString("yyyy-MM-dd");
                                    }
                                    else
                                    {
                                        //数值型
                                        arr[j] = row.GetCell(j).NumericCellValue;
                                    }
                                    break;
                                case CellType.Blank:
                                    arr[j] = string.Empty;
                                    break;
                                case CellType.Formula:
                                    // The evaluator type must match the workbook format, so the
                                    // extension picks XSSF for .xlsx and HSSF for anything else. A
                                    // numeric result reads the cell's date or number, and any
                                    // other result uses the evaluated string.
                                    if (Path.GetExtension(strFileName).ToLower().Trim() == ".xlsx")
                                    {
                                        XSSFFormulaEvaluator eva = new XSSFFormulaEvaluator(book);

                                        if (eva.Evaluate(row.GetCell(j)).CellType == CellType.Numeric)
                                        {
                                            if (DateUtil.IsCellDateFormatted(row.GetCell(j)))
                                            {
                                                //日期型，格式化为字符串
                                                arr[j] = row.GetCell(j).DateCellValue.ToString("yyyy-MM-dd");
                                            }
                                            else
                                            {
                                                //数值型
                                                arr[j] = row.GetCell(j).NumericCellValue;
                                            }
                                        }
                                        else
                                        {
                                            arr[j] = eva.Evaluate(row.GetCell(j)).StringValue;
                                        }
                                    }
                                    else
                                    {
                                        HSSFFormulaEvaluator eva = new HSSFFormulaEvaluator(book);

                                        if (eva.Evaluate(row.GetCell(j)).CellType == CellType.Numeric)
                                        {
                                            if (DateUtil.IsCellDateFormatted(row.GetCell(j)))
                                            {
                                                //日期型，格式化为字符串
                                                arr[j] = row.GetCell(j).DateCellValue.ToString("yyyy-MM-dd");
                                            }
                                            else
                                            {
                                                //数值型
                                                arr[j] = row.GetCell(j).NumericCellValue;
                                            }
                                        }
                                        else
                                        {
                                            arr[j] = eva.Evaluate(row.GetCell(j)).StringValue;
                                        }
                                    }

                                    break;
                                default:
                                    // Every remaining cell type is read through StringCellValue.
                                    arr[j] = row.GetCell(j).StringCellValue;
                                    break;
                            }
                            // One non-blank value is enough to keep the row.
                            if (arr[j] != null && !string.IsNullOrEmpty(arr[j].ToString().Trim()))
                            {
                                IsNull = false;
                            }
                        }
                    }
                }
                if (!IsNull)
                {
                    // Rows.Add fills columns by position, and when arr is shorter than the table,
                    // the columns past its end keep their default.
                    dt.Rows.Add(arr);
                }
            }
            return dt;
        }

        /// <summary> 
        /// DataTable导出到Excel文件 
        /// </summary> 
        /// <param name="dt">源DataTable</param> 
        public static bool DataTableToExcel(DataTable dt)
        {
            // Returns false without writing when dt is null or has no rows, and also when any step
            // throws. Sheet row 0 holds the column names, and row i of dt goes to sheet row i + 1.
            bool success = false;
            IWorkbook workbook = null;
            FileStream fs = null;
            IRow row = null;
            ISheet sheet = null;
            ICell cell = null;
            try
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    workbook = new HSSFWorkbook();
                    sheet = workbook.CreateSheet("Sheet0");   //excle中sheet的名称
                    int count = dt.Rows.Count;  //行数
                    int columncout = dt.Columns.Count;  //列数
                    //生成第一行，即列名
                    row = sheet.CreateRow(0);
                    for (int j = 0; j < columncout; j++)
                    {
                        cell = row.CreateCell(j);
                        cell.SetCellValue(dt.Columns[j].ColumnName);
                    }



                    //生成多行多列，即数据内容
                    for (int i = 0; i < count; i++)
                    {
                        row = sheet.CreateRow(i + 1);
                        string rightAnswer = "";
                        for (int j = 0; j < columncout; j++)
                        {

                            cell = row.CreateCell(j);
                            // Column 17 must hold a JSON array of objects with "value" and
                            // "isright". The cell gets each value followed by "|", and the value
                            // marked "yes" is remembered. For
                            // [{"value":"A","isright":"no"},{"value":"B","isright":"yes"}], the
                            // cell is "A|B|".
                            if (j == 17)
                            {
                                JArray job = JArray.Parse(dt.Rows[i][j].ToString());
                                string optionsText = "";
                                foreach (JObject cc in job)
                                {
                                    if (cc["isright"].ToString() == "yes")
                                    {
                                        rightAnswer = cc["value"].ToString();
                                    }
                                    optionsText += cc["value"] + "|";
                                }

                                cell.SetCellValue(optionsText);
                            }
                            else if (j == 18)
                            {
                                // Column 18 ignores the table's own value and writes the answer
                                // found in column 17 of the same row ("B" above). It then clears
                                // the answer so the next row starts blank.
                                cell.SetCellValue(rightAnswer);
                                rightAnswer = "";
                            }
                            else
                            {
                                cell.SetCellValue(dt.Rows[i][j].ToString());
                            }


                        }
                    }

                    //保存
                    using (fs = global::System.IO.File.Create("D:/myxls.xls"))
                    {
                        // The workbook is written to a fixed path on the server's disk, replacing
                        // any earlier file there, and success is set only after Write returns.
                        workbook.Write(fs);//向打开的这个xls文件中写入Sheet表并保存。
                        success = true;
                    }
                }
                return success;
            }
            catch (Exception)
            {
                // fs is non-null only when the failure came after File.Create, and then it is
                // closed before returning false.
                if (fs != null)
                {
                    fs.Close();
                }
                return false;
            }
        }
        public ActionResult Center()
        {
            return View();
        }
        /// <summary>
        /// 登录验证跳转
        /// </summary>
        /// <param name="ACode">code</param>
        /// <returns></returns>
        [LoginCheckFilter(IsCheck = false)]
        [HttpGet]
        public ActionResult CheckLogin(string ACode)
        {
            try
            {
                //拼接请求链接
                string strUrl = global::System.Configuration.ConfigurationManager.AppSettings["AccountApiUrl"];

                // The caller's ACode is sent with the application id, the secret and AllMenu=1 as
                // form data to the URL in the AccountApiUrl app setting.
                string postData = "ACode=" + ACode + "&AppId=YOUR_APP_ID&Secret=YOUR_APP_SECRET&AllMenu=1";

                string content = Common.InterfaceHelper.InterMethod(postData, strUrl, "POST");
                JObject response = JObject.Parse(content);

                // The reply must contain an AccInfo object. Its AuthMenu value is a JSON string
                // that is deserialized again into the menu list kept in the session.
                JToken accInfo = response["AccInfo"];
                string AuthMenu = accInfo["AuthMenu"].ToString();

                JavaScriptSerializer jc = new JavaScriptSerializer();
                List<menu> list = jc.Deserialize<List<menu>>(AuthMenu);

                Session["SessionManagerInfo"] = accInfo["AccId"].ToString();

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Id", accInfo["AccId"].ToString());
                dic.Add("AdminId", accInfo["Account"].ToString());
                dic.Add("AdminType", accInfo["IsSysAdmin"].ToString());
                dic.Add("AuthMenu", list);
                dic.Add("RoleName", accInfo["Name"].ToString());
                dic.Add("OrgId", accInfo["OrgId"].ToString());

                // Every other action here expects this session shape: AuthMenu holds a List<menu>,
                // and AdminId is the account name written into log entries.
                Session["SessionManagerInfo"] = dic;

            }
            catch (Exception)
            {
                // A failure in the request, in parsing or from a missing field lands here. It
                // returns a small layui page showing an invalid-code message instead of
                // redirecting.
                string str = @"<html><head><link rel=""stylesheet"" href=""../Scripts/layui/css/layui.css""></head><script src=""../Scripts/layui/layui.js""></script><script>layui.use(['layer', 'form'], function(){var layer = layui.layer,form = layui.form;layer.msg('code无效！');});</script></html>";

                return Content(str, "text/html");
            }

            Response.ContentType = "text/json";
            return Redirect("Index");
        }
        /// <summary>
        /// 用户退出,记录日志
        /// </summary>
        public void Cancellation()
        {
            // A logout entry is written only while the session still holds the login dictionary,
            // and in either case the value is then replaced.
            var sessionvalue = Session["SessionManagerInfo"] as Dictionary<string, object>;
            if (sessionvalue != null)
            {
                // Formatting the current time and parsing it back drops fractions of a second, so
                // add_time is stored in whole seconds.
                sys_log logoutLog = new sys_log
                {
                    action_type = ActionEnum.退出系统.ToString(),
                    admin_id = sessionvalue["AdminId"].ToString(),
                    description = sessionvalue["AdminId"] + "注销了系统登录",
                    login_ip = Utils.GetAddressIp(),
                    add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                };

                new BLL.sys_log().Add(logoutLog);
            }

            // Storing an empty string keeps the key, but later "as Dictionary" reads yield null,
            // so GetNavigation then returns an empty array.
            Session["SessionManagerInfo"] = "";
        }
        /// <summary>
        /// 获取顶部导航栏目菜单
        /// </summary>
        /// <returns></returns>
        public string GetNavigation()
        {
            Dictionary<string, object> sessionvalue = Session["SessionManagerInfo"] as Dictionary<string, object>;
            JArray ja = new JArray();

            // Without a login dictionary, the reply is "[]".
            if (sessionvalue != null)
            {
                // Only menus with ParentId 0 are top level. class_layer is always 0, and
                // class_list wraps the id in commas, so menu 12 gives ",12,".
                List<menu> nlist = (sessionvalue["AuthMenu"] as List<menu>).Where(it => it.ParentId == 0).ToList();

                if (nlist.Count > 0)
                {
                    foreach (var item in nlist)
                    {
                        JObject job = new JObject(
                            new JProperty("nav_id", item.MenuId),
                            new JProperty("class_layer", 0),
                            new JProperty("class_list", "," + item.MenuId + ","),
                            new JProperty("link_url", item.Url),
                            new JProperty("parent_id", item.ParentId),
                            new JProperty("sort", item.Sort),
                            new JProperty("title", item.MenuName)
                            );

                        ja.Add(job);
                    }
                }
            }

            Response.ContentType = "text/json";
            return ja.ToString();
        }
        /// <summary>
        /// 获取顶部导航栏目的下级菜单
        /// </summary>
        /// <param name="navId"></param>
        /// <returns></returns>
        public string GetLowerLevel(string navId)
        {
            string result = "";

            // Needs a login dictionary and a numeric navId, or the lookup or int.Parse throws. An
            // empty menu list returns an empty string rather than "[]".
            Dictionary<string, object> sessionvalue = Session["SessionManagerInfo"] as Dictionary<string, object>;

            List<menu> list = (sessionvalue["AuthMenu"] as List<menu>);

            if (list.Count > 0)
            {
                result = SonNavigation(list, int.Parse(navId)).ToString();
            }

            return result;
        }
        /// <summary>
        /// 递归获取子菜单
        /// </summary>
        /// <param name="navigations">菜单列表</param>
        /// <param name="navid">顶部菜单ID</param>
        /// <returns></returns>
        public JArray SonNavigation(List<menu> navigations, int navid)
        {
            JArray result = new JArray();

            // Only children of navid with Type 0 are included. Each is expanded by recursion, and
            // "items" is added only when it has children of its own. For menus 1→5→9, asking for 1
            // gives [{nav_id 5, items:[{nav_id 9}]}]. ParentId links must form a tree, since a
            // cycle would recurse without end.
            List<menu> nlist = navigations.Where(m => m.ParentId.Equals(navid) && m.Type==0).ToList();

            foreach (var row in nlist)
            {
                var s1 = SonNavigation(navigations, row.MenuId);

                JObject job = new JObject();
                job.Add(new JProperty("nav_id", row.MenuId));
                job.Add(new JProperty("link_url", row.Url));
                job.Add(new JProperty("parent_id", row.ParentId));
                job.Add(new JProperty("text", row.MenuName));
                if (s1.Count > 0)
                {
                    job.Add(new JProperty("items", s1));
                }
                result.Add(job);
            }

            return result;
        }
    }
}
