/*
 * Imports quiz questions from an uploaded Excel workbook, holding the parsed rows in the ASP.NET
 * cache under "importData" with a 60-second sliding expiration until they are stored. The POST
 * ImportQuestion saves the upload under an Excel folder in the application base directory, parses
 * the first sheet with NPOI into a DataTable and caches it. BindCacheData, RemoveData and SaveData
 * all work on that same cached table, and each Cache.Insert restarts the 60-second window.
 * RemoveData parses the "id" column, which BindCacheData adds and numbers, so the preview must be
 * bound before rows are removed. SaveData turns each row into a questions record plus an option
 * JSON string and reports success and failure counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using JaltaNex.Common;
using JaltaNex.Model;
using System.Data;
using System.IO;
using System.Data.OleDb;
using Newtonsoft.Json.Linq;
using JaltaNex.Common.Enums;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace JaltaNex.Web.Controllers.Admin.Content
{
    public class ImportController : Controller
    {
        /// <summary>
        /// Renders the upload form with ViewBag.State "0", the same value the POST action reports
        /// on failure.
        /// </summary>
        public ActionResult ImportQuestion(string tableName)
        {
            ViewBag.State = "0";
            return View();
        }
        /// <summary>
        /// Every failure, whether a bad extension, a save error or a parse error, is caught and
        /// reported only as State "0". State "1" means the table is in the cache.
        /// </summary>
        [HttpPost]
        public ActionResult ImportQuestion(HttpPostedFileBase file)
        {
            try
            {
                // && binds tighter than ||, so the file is rejected when its name is empty or its
                // extension is neither .xlsx nor .xls. The comparison is case-sensitive, so
                // "Q.XLSX" is rejected.
                if (string.Empty.Equals(file.FileName) || !Path.GetExtension(file.FileName).Equals(".xlsx") && !Path.GetExtension(file.FileName).Equals(".xls"))
                {
                    throw new ArgumentException("当前文件格式不正确,请确保正确的Excel文件格式!");
                }
                string url = AppDomain.CurrentDomain.BaseDirectory + "Excel\\";
                if (!Directory.Exists(url))
                {
                    Directory.CreateDirectory(url);
                }
                // Path.GetFileName keeps only the bare name, so any directory part sent by the
                // client is not joined onto the Excel folder.
                var path = Path.Combine(url, Path.GetFileName(file.FileName));
                file.SaveAs(path);//把文件先保存到服务器端的位置
                // Parsing reads the saved copy on disk, and the path's extension decides which
                // NPOI workbook class is used.
                DataTable dt = ExcelToDataTable(path);

                //HttpContext.Cache是当前Cache所在容器
                //微软官方定义：ASP.NET 中的应用程序缓冲并不是跨应用程序共享的。另外 Cache.Insert 方法会创建对象的新实例。
                //只要将引用赋值给 Cache 对象，当再次检索该项时，将返回该引用，而不是该项副本。

                HttpContext.Cache.Insert("importData", dt, null, global::System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromSeconds(60));
                // Reached only after parsing and caching both succeed.
                ViewBag.State = "1";
            }
            catch
            {
                ViewBag.State = "0";

            }
            return View();
        }

        /// <summary>
        /// Returns the cached rows as a JSON array, or "[]" when the cache entry has expired or was
        /// never set. On the first call the table gains an int "id" column whose cells start as
        /// DBNull; DataTableToJArray fills it in either branch.
        /// </summary>
        public string BindCacheData()
        {
            var data = new JArray();
            DataTable dt = HttpContext.Cache["importData"] as DataTable;
            if (dt != null)
            {
                if (dt.Columns.Contains("id") == false)
                {
                    dt.Columns.Add("id", typeof(int));
                    data = DataTableToJArray(dt);
                }
                else
                {
                    data = DataTableToJArray(dt);
                }
            }
            Response.ContentType = "text/json";
            return data.ToString();
        }

        //将excel表数据转换为DataTable數據
        private DataTable ExcelToDataTable(string path, bool isColumnName = true)
        {
            // Reads only the first worksheet. By default the first row supplies column names and
            // later rows become DataRows, so column index j always matches sheet cell index j.
            DataTable dataTable = null;   //新建data表
            FileStream fs = null;
            IWorkbook wk = null;    //Excel工作簿
            int startRow = 0;

            try
            {
                // The ".xlsx" test comes first because ".xls" is a prefix of ".xlsx". IndexOf
                // matches anywhere in the path, not only at its end.
                using (fs = global::System.IO.File.OpenRead(path))   //打开一个Excel文件
                {
                    //根据指定的文件名创建相应的对象
                    if (path.IndexOf(".xlsx") > 0) // 2007版本
                        wk = new XSSFWorkbook(fs);
                    else if (path.IndexOf(".xls") > 0) // 2003版本
                        wk = new HSSFWorkbook(fs);
                    // If neither extension is found, wk stays null and the method returns null
                    // instead of an empty table.
                    if (wk != null)
                    {
                        ISheet sheet = wk.GetSheetAt(0);  //获取第一个工作表(从0开始)
                        // An empty table is returned if the first sheet is null.
                        dataTable = new DataTable();   //创建data表
                        if (sheet != null)
                        {
                            // LastRowNum is the zero-based index of the last row, so a header plus
                            // 3 data rows gives 3, and the copy loop reads rows 1 to 3. A sheet
                            // with only one row gives 0 and yields a table with no columns.
                            int rowCount = sheet.LastRowNum;    //excel最后一行的行号
                            if (rowCount > 0)
                            {
                                //第一行必须为字段名称哦
                                IRow firstRow = sheet.GetRow(0);  //选取第一行
                                // LastCellNum is one past the last cell index, so a header in
                                // columns A to F gives 6. Data cells beyond this count are
                                // ignored.
                                int cellCount = firstRow.LastCellNum;  //excel总列数
                                DataColumn dataColumn = null;
                                ICell cell = null;

                                // Header text becomes the column names. Two headers with the same
                                // text make Columns.Add throw DuplicateNameException, which
                                // reaches the caller's catch.
                                if (isColumnName)  //若第一行时字段名称
                                {
                                    //读取第0行的数据作为列名
                                    startRow = 1;
                                    for (int i = 0; i < cellCount; i++)
                                    {
                                        cell = firstRow.GetCell(i);
                                        if (cell != null && cell.StringCellValue != null)
                                        {
                                            dataColumn = new DataColumn(cell.StringCellValue);
                                            dataTable.Columns.Add(dataColumn);
                                        }
                                        else
                                        {
                                            // An auto-named column keeps later columns aligned
                                            // with their cell numbers.
                                            dataTable.Columns.Add();    //没有表头的列也占一列，使列号与单元格号相同
                                        }
                                    }
                                }
                                else
                                {
                                    //若果第一行不是字段名称
                                    for (int i = firstRow.FirstCellNum; i < cellCount; i++)
                                    {
                                        // Names start at "column1" for cell 0 when no header row
                                        // is used.
                                        dataColumn = new DataColumn("column" + (i + 1));
                                        dataTable.Columns.Add(dataColumn);   //创建列的属性
                                    }
                                }

                                //将Excel数据复制到新建DataTable数据表中
                                for (int i = startRow; i <= rowCount; i++)
                                {
                                    IRow row = sheet.GetRow(i);  //读取excel 的每一行
                                    // Rows that NPOI never created come back null and are skipped,
                                    // so DataTable row positions can differ from sheet row
                                    // numbers.
                                    if (row != null)  //不为null 表示此行包含数据
                                    {
                                        //给新建的row加列赋值
                                        DataRow dataRow = dataTable.NewRow();
                                        // Starts at the row's own FirstCellNum, so cells before it
                                        // stay DBNull. A row whose first cell is in column C
                                        // leaves columns 0 and 1 as DBNull.
                                        for (int j = row.FirstCellNum; j < cellCount; j++)
                                        {
                                            cell = row.GetCell(j);  //读取每行的列
                                            if (cell == null)
                                            {
                                                // A missing cell becomes "" rather than DBNull, so
                                                // later ToString calls give an empty string either
                                                // way.
                                                dataRow[j] = "";    //拿到的excel行里面加的列也有要把该列的数据赋值为""读取数据显示正常(有些解决方案excel如果有空的列行导入不了)
                                            }
                                            else
                                            {
                                                //读取cell类型进行传值读取  类型
                                                switch (cell.CellType)
                                                {
                                                    // Formula, boolean and error cells reach default and
                                                    // leave the column DBNull.
                                                    case CellType.String:
                                                        dataRow[j] = cell.StringCellValue;
                                                        break;
                                                    case CellType.Numeric:
                                                        //判断是否为时间类型
                                                        short format = cell.CellStyle.DataFormat;
                                                        // A numeric cell whose style format is one of these
                                                        // four codes is stored as a DateTime. Any other
                                                        // numeric value is stored as a double, for example 3
                                                        // becomes 3.0, whose ToString is "3".
                                                        if (format == 14 || format == 31 || format == 57 || format == 58)
                                                        {
                                                            dataRow[j] = cell.DateCellValue;
                                                        }
                                                        else
                                                        {
                                                            dataRow[j] = cell.NumericCellValue;
                                                        }
                                                        break;
                                                    case CellType.Blank:
                                                        dataRow[j] = "";
                                                        break;
                                                    case CellType.Unknown:
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                        // A row is added even when every cell in it is blank.
                                        dataTable.Rows.Add(dataRow);   //创建的DataTable加载Excel家在好的数据表
                                    }
                                }
                            }
                        }
                    }
                }
                return dataTable;
            }
            catch (Exception e)
            {
                // Closes the stream and rethrows the same exception so that ImportQuestion's catch
                // reports State "0".
                if (fs != null)
                {
                    fs.Close();
                }
                throw;
            }
        }
        /// <summary>
        /// Reads the "Querstion" form field as comma-separated ids, for example "2,5,", which
        /// TrimEnd and Split turn into ["2","5"]. It removes the cached rows with those ids and
        /// returns {"Success": count}.
        /// </summary>
        public string RemoveData()
        {
            var checkedIds = Requests.GetFormString("Querstion");
            int removedCount = 0;
            var ids = checkedIds.TrimEnd(',').Split(',');
            DataTable dt = HttpContext.Cache["importData"] as DataTable;
            if (dt != null)
            {
                // The ids are copied first. int.Parse throws if an id cell is still DBNull, which
                // is the case when BindCacheData has not numbered the table.
                List<int> dataIds = new List<int>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //保存原始id集合数据
                    dataIds.Add(int.Parse(dt.Rows[i]["id"].ToString()));
                }

                // Walking backwards means RemoveAt(i) shifts only rows already checked, so
                // dataIds[i] still matches dt.Rows[i]. With ids 1 to 5 and "2,5", row 5 then row 2
                // are removed, leaving 1,3,4, which the next BindCacheData renumbers to 1,2,3.
                for (int i = dataIds.Count - 1; i >= 0; i--)
                {
                    //倒序删除选中id对应的行
                    if (ids.Contains(dataIds[i].ToString()))
                    {
                        dt.Rows.RemoveAt(i);
                        removedCount++;

                    }

                }
                //重新覆盖缓存

                HttpContext.Cache.Insert("importData", dt, null, global::System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromSeconds(60));
            }
            // Reports 0 when the cache entry is gone.
            return new JObject(new JProperty("Success", removedCount)).ToString();
        }
        /// <summary>
        /// Builds every model first, then saves them by index, so list[i] and dt.Rows[i] always
        /// refer to the same row.
        /// </summary>
        public string SaveData()
        {
            //先从缓存中拿到数据
            DataTable dt = HttpContext.Cache["importData"] as DataTable;
            int SuccessRowNum = 0;
            int FailureRowNum = 0;
            if (dt != null)
            {
                List<questions> list = new List<questions>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //加载到Model实体上
                    questions model = DataRowToModel(dt.Rows[i]);

                    list.Add(model);

                }
                for (int i = 0; i < list.Count; i++)
                {
                    //根据MODEL数据进行添加操作
                    string optionJson = "[";
                    // The option-building logic here also appears in DataTableToJArray, so any
                    // change must be made in both to keep the preview matching what is saved.
                    // Without '|', the whole answer becomes one option with key '1' marked yes,
                    // whatever 正确答案 holds.
                    if (dt.Rows[i]["答案(用|符号隔开)"].ToString().IndexOf('|') < 0)
                    {
                        optionJson += "{\"key\":'1',\"value\":'"
                            + HttpUtility.JavaScriptStringEncode(dt.Rows[i]["答案(用|符号隔开)"].ToString())
                            + "',\"isright\":'" + "yes" + "'},";
                    }
                    else
                    {
                        // Only leading and trailing whitespace and trailing pipes are removed, so
                        // "A||B" still yields an empty middle option. For "A|B|C|" with 正确答案 "B",
                        // keys 1, 2 and 3 are produced and only key 2 is marked yes.
                        string[] res = dt.Rows[i]["答案(用|符号隔开)"].ToString().Trim().TrimEnd('|').Split('|');
                        for (int j = 0; j <= res.Length - 1; j++)
                        {
                            // The match is exact and case-sensitive, so a correct answer with
                            // extra spaces marks no option yes.
                            if (res[j] == dt.Rows[i]["正确答案"].ToString())
                            {
                                optionJson += "{\"key\":'" + (j + 1) + "',\"value\":'"
                                    + HttpUtility.JavaScriptStringEncode(res[j]) + "',\"isright\":'" + "yes" + "'},";
                            }
                            else
                            {
                                optionJson += "{\"key\":'" + (j + 1) + "',\"value\":'"
                                     + HttpUtility.JavaScriptStringEncode(res[j]) + "',\"isright\":'" + "no" + "'},";
                            }
                        }
                    }

                    // Drops the comma left by the last option before closing the array.
                    optionJson = optionJson.TrimEnd(',') + "]";
                    var id = new JaltaNex.BLL.questions().Add(list[i]);//题目数据导入
                    var optionModel = new question_option();
                    optionModel.question_id = id;
                    optionModel.option = optionJson;
                    // The option row is inserted only when the question insert returned a positive
                    // id. A question whose option insert fails is still stored but counted as a
                    // failure.
                    var optionId = id > 0 ? new JaltaNex.BLL.question_option().Add(optionModel) : 0;//题目选项数据导入
                    if (id > 0 && optionId > 0)
                    {
                        SuccessRowNum++;
                    }
                    else
                    {
                        FailureRowNum++;
                    }
                }
            }
            Response.ContentType = "text/json";
            return new JObject(new JProperty("Success", SuccessRowNum), new JProperty("Failure", FailureRowNum)).ToString();
        }
        /// <summary>
        /// Every named column must exist, because the DataRow indexer throws ArgumentException for
        /// an unknown column name. An empty cell holds DBNull, which is not null, so the null
        /// checks pass and ToString yields "".
        /// </summary>
        public questions DataRowToModel(DataRow row)
        {
            questions model = new questions();
            if (row != null)
            {
                if (row["题干"] != null)
                {
                    model.question = row["题干"].ToString();
                }
                model.category_id = "KeJu";
                // Every branch assigns 38, so any non-empty 类型 gives type_id 38, and an empty one
                // leaves the property's default.
                if (row["类型"] != null && row["类型"].ToString() != "")
                {
                    //基础数据可以导出做个字典表数据 再进入这个函数给类型或者难度赋值
                    if (row["类型"].ToString().Equals("国学")) { model.type_id = 38; }
                    else if (row["类型"].ToString().Equals("历史")) { model.type_id = 38; }
                    else if (row["类型"].ToString().Equals("")) { model.type_id = 38; }
                    else if (row["类型"].ToString().Equals("")) { model.type_id = 38; }
                    else if (row["类型"].ToString().Equals("")) { model.type_id = 38; }
                    else { model.type_id = 38; }


                }
                // A 题型 that matches none of the four names leaves type_enum unset. Matches are
                // stored as the enum member's name.
                if (row["题型"] != null)
                {
                    if (row["题型"].ToString().Equals("选择题")) { model.type_enum = ProblemTypeEnum.选择题.ToString(); }
                    else if (row["题型"].ToString().Equals("是非题")) { model.type_enum = ProblemTypeEnum.是非题.ToString(); }
                    else if (row["题型"].ToString().Equals("连线题")) { model.type_enum = ProblemTypeEnum.连线题.ToString(); }
                    else if (row["题型"].ToString().Equals("填空题")) { model.type_enum = ProblemTypeEnum.填空题.ToString(); }
                }
                model.link_url = "";
                if (row["相关标签"] != null)
                {
                    model.tags = row["相关标签"].ToString();
                }
                // The first character of the question goes through Utils.GetPinyinCode and is
                // uppercased. An empty question gives "".
                model.letter = model.question.Length == 0 ? "" : Utils.GetPinyinCode(model.question.Substring(0, 1), true).ToUpper();
                model.read_level = 1;
                model.hits = 0;
                model.price = decimal.Parse("0.00");

                // An unrecognized difficulty leaves star_level at its default, and a recognized
                // one stores the DifficultyEnum member as an int.
                if (row["难度"] != null && row["难度"].ToString() != "")
                {
                    if (row["难度"].ToString().Equals("入门")) { model.star_level = (int)DifficultyEnum.入门; }
                    else if (row["难度"].ToString().Equals("简单")) { model.star_level = (int)DifficultyEnum.简单; }
                    else if (row["难度"].ToString().Equals("正常")) { model.star_level = (int)DifficultyEnum.正常; }
                    else if (row["难度"].ToString().Equals("困难")) { model.star_level = (int)DifficultyEnum.困难; }
                    else if (row["难度"].ToString().Equals("专业")) { model.star_level = (int)DifficultyEnum.专业; }

                }
                if (row["习题显示"] != null && row["习题显示"].ToString() != "")
                {
                    // Any text containing "是" gives 1, other non-empty text gives 0, and an empty
                    // cell leaves the default.
                    model.exercises = (row["习题显示"].ToString().Contains("是")) ? 1 : 0;
                }
                model.status = (int)StatusEnum.Published;
                model.score = 10;
                // Formatting to seconds and parsing back drops the fractional part, so
                // 10:15:30.789 is stored as 10:15:30.
                model.issue_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                model.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                model.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return model;
        }
        /// <summary>
        /// Requires the "id" column. It renumbers the rows, re-caches the table, and returns one
        /// object per row with the raw cell values (type_id is the 类型 text, not 38) and "val" as
        /// the option JSON string rather than a nested array.
        /// </summary>
        public JArray DataTableToJArray(DataTable dataTable)
        {
            var jsonArray = new JArray();
            //如果最后几行被删除
            //会导致重新加载时原有数 据顺序会混乱
            //要将数据进行排序
            //重置行
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Renumbering makes ids contiguous after removals, so rows left with ids 1, 3, 4
                // become 1, 2, 3. The ids sent to RemoveData must come from the latest bind.
                dataTable.Rows[i]["id"] = i + 1;
            }
            //重新更新缓存
            HttpContext.Cache.Insert("importData", dataTable, null, global::System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromSeconds(60));
            if (dataTable.Rows.Count > 0)
            {

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    //根据答案生成对应的选项内容
                    string optionJson = "[";
                    if (dataTable.Rows[i]["答案(用|符号隔开)"].ToString().IndexOf('|') < 0)
                    {
                        optionJson += "{\"key\":'1',\"value\":'"
                          + HttpUtility.JavaScriptStringEncode(dataTable.Rows[i]["答案(用|符号隔开)"].ToString())
                          + "',\"isright\":'" + "yes" + "'},";
                    }
                    else
                    {
                        string[] res = dataTable.Rows[i]["答案(用|符号隔开)"].ToString().Trim().TrimEnd('|').Split('|');
                        for (int j = 0; j <= res.Length - 1; j++)
                        {
                            if (res[j] == dataTable.Rows[i]["正确答案"].ToString())
                            {
                                optionJson += "{\"key\":'" + (j + 1) + "',\"value\":'"
                                    + HttpUtility.JavaScriptStringEncode(res[j]) + "',\"isright\":'" + "yes" + "'},";
                            }
                            else
                            {
                                optionJson += "{\"key\":'" + (j + 1) + "',\"value\":'"
                                     + HttpUtility.JavaScriptStringEncode(res[j]) + "',\"isright\":'" + "no" + "'},";
                            }
                        }
                    }

                    optionJson = optionJson.TrimEnd(',') + "]";

                    // The JSON id equals i + 1, which matches the id just written into the cached
                    // row, so a later RemoveData call can match it.
                    jsonArray.Add(new JObject(
                        new JProperty("id", i + 1),
                        new JProperty("question", dataTable.Rows[i]["题干"]),
                        new JProperty("type_id", dataTable.Rows[i]["类型"]),
                        new JProperty("type_enum", dataTable.Rows[i]["题型"]),
                        new JProperty("star_level", dataTable.Rows[i]["难度"]),
                        new JProperty("tags", dataTable.Rows[i]["相关标签"]),
                        new JProperty("val", optionJson)
                        ));
                }

            }
            return jsonArray;
        }
    }
}
