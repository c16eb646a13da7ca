/*
 * Runs the admin pages and AJAX endpoints for competitions whose category is the Wisdom member of
 * CompetTemplateEnum: listing, creating and editing them, canceling and restoring, deleting,
 * viewing entrant results, and exporting them to Excel. The Add GET action and GetCdlist build the
 * same edit form, with one stage-detail row for each stage the chosen organization offers
 * (ExamType, fed by GetLibrary). The Add POST action saves the competition and its per-stage
 * compet_details rows. It works out which stages to add, edit or delete by comparing the stored
 * details with the submitted select_stage list. Session["SessionManagerInfo"] supplies AdminId,
 * AdminType and OrgId for access filters and log entries. Session["SessionGroupInfo"] carries the
 * chosen organization from GetCdlist to the next Add GET, and Add POST and Back clear it.
 */
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.IO;
using JaltaNex.Web.Controllers.API;
namespace JaltaNex.Web.Controllers.Admin.Content
{
    public class WisdomCompetController : Controller
    {
        /// <summary>
        /// Shared competition model for the current controller instance. List and the create-mode
        /// form render it blank, and Add, Delete, Cancle and GetCdlist replace it with the record
        /// they load by id.
        /// </summary>
        private Model.compet _compet = new Model.compet();
        /// <summary>
        /// The enum member's name, used as the competition category_id filter, the stage ssCompet
        /// filter, and the folder name for cover uploads. Getstages writes the same text 'Wisdom'
        /// as a literal instead of reading this field.
        /// </summary>
        private readonly string _competCategory = CompetTemplateEnum.Wisdom.ToString();
        /// <summary>
        /// Renders the list page with the blank shared model; the table rows come from
        /// GetCompetList through a separate request.
        /// </summary>
        public ActionResult List()
        {
            return View(_compet);
        }

        /// <summary>
        /// Builds the create form when id is 0 and the edit form for an existing competition
        /// otherwise. The view receives one detail row for each stage the organization offers.
        /// </summary>
        [AuthCheck(Action = ActionEnum.Add, NavName = "10191")]
        public ActionResult Add(long id)
        {
            #region 获取考级机构
            List<SelectListItem> selist = new List<SelectListItem>();
            // Turns every ExamAdmitEnum member into a drop-down item, with the member's
            // Description() as the text and its name as the value.
            selist.AddRange((from ExamAdmitEnum myCode in (Enum.GetValues(typeof(ExamAdmitEnum))) select new { myCode, strName = myCode.Description() } into a select new SelectListItem { Text = a.strName, Value = a.myCode.ToString() }));
            #endregion
            //如果是大赛修改 获取大赛信息
            if (id > 0)
            {
                // The organization used for the stage list below comes from the stored
                // competition, so it has to be loaded before ExamType is called.
                _compet = new BLL.compet().GetModel(id);
            }

            // Loads the stored stage details joined with stage data, in stage sort order; with id
            // 0 it asks for compet_id=0 details.
            List<Model.compet_details> cdlist = new BLL.compet_details().GetModelLists("ccd.compet_id=" + id + " order by cs.sort");//查询修改的大赛详情
            List<Model.compet_details> nlist = new List<Model.compet_details>();
            // On edit the competition's own group_id decides which stages appear. On create it is
            // the organization that GetCdlist last put in the session, or empty, and ExamType then
            // falls back to the first organization available.
            string sGroupId = id > 0 ? _compet.group_id : Session["SessionGroupInfo"] == null ? "" : Session["SessionGroupInfo"].ToString();
            var strdata = ExamType(sGroupId);//获取考级
            if (!String.IsNullOrEmpty(strdata))
            {
                JArray arr = JArray.Parse(strdata);
                // Adds one blank detail for each offered stage, holding only its exam_type, with
                // join_time 0 and an empty category, so the form can show an empty row for every
                // stage.
                foreach (var item in arr)
                {
                    Model.compet_details cd = new Model.compet_details();
                    cd.exam_type = item["value"].ToString();
                    cd.category_id = "";
                    cd.join_time = 0;
                    nlist.Add(cd);
                }
            }
            //创建一个JArray数组
            JArray jarray = new JArray();
            if (id > 0)//如果是修改
            {
                _compet = new BLL.compet().GetModel(id);
                if (cdlist.Count > 0)//修改大赛的考级详情大于0
                {
                    foreach (var item in cdlist)
                    {
                        // Each stored detail becomes a pre-selected option: its text is the stage
                        // title looked up by exam_type and its value is the numeric stage id.
                        jarray.Add(new JObject(new JProperty("text", new BLL.stage().GetModel(Int64.Parse(item.exam_type)).title), new JProperty("value", int.Parse(item.exam_type))));
                    }
                }
                // Replaces each blank row with the stored detail for the same exam_type when there
                // is one. Example: offered stages 5, 7 and 9 with a stored detail for 7 only give
                // blank 5, stored 7, blank 9. Stored details whose stage is no longer offered drop
                // out of the rows but stay in jarray.
                var query = nlist.Select(obj => new { obj = obj, single = cdlist.Where(a => a.exam_type == obj.exam_type).ToList() }).Select(a => a.single.Count > 0 ? a.single[0] : a.obj).ToList();

                cdlist.Clear();
                cdlist = query;

                foreach (var cd in cdlist)
                {
                    // Only stored details have cd_id above 0; blank rows have no dates to convert.
                    if (cd.cd_id > 0)
                    {
                        cd.begin_time = Convert.ToDateTime(cd.begin_time.ToString());
                        cd.end_time = Convert.ToDateTime(cd.end_time.ToString());
                    }
                }
                ViewBag.PageName = "编辑大赛";
            }
            else
            {
                cdlist.Clear();
                cdlist = nlist;
                // A create form starts with a single placeholder option whose value is 0.
                jarray.Add(new JObject(new JProperty("text", "请选择"), new JProperty("value", 0)));
                ViewBag.PageName = "创建大赛";
            }
            ViewBag.cdlist = cdlist;//当前需添加的大赛详情
            ViewData["arr"] = jarray.ToString();
            ViewBag.selist = selist;
            // ViewBag.Admin is "0" for the manager whose AdminId is "1" and "1" for every other
            // manager.
            if ((Session["SessionManagerInfo"] as Dictionary<string, Object>)["AdminId"].ToString() == "1")
            {
                ViewBag.Admin = "0";
            }
            else
            {
                ViewBag.Admin = "1";
            }
            return View("Add", _compet);
        }

        /// <summary>
        /// Saves the form. With id above 0 it updates the competition, applies stage adds, edits
        /// and deletes, logs an Edit entry, and redirects. Otherwise it inserts a new competition
        /// and one detail for each selected stage. Per-stage fields arrive as comma-joined lists
        /// named item.*, one entry per form row.
        /// </summary>
        [HttpPost]
        [AuthCheck(Action = ActionEnum.Add, NavName = "10191")]
        public ActionResult Add(FormCollection fc, Int32 id, HttpPostedFileBase cover)
        {
            // The upload runs before branching. It returns an empty string when there is no file
            // or the extension is not allowed.
            string strFileName = UploadFile(cover);
            if (id > 0)
            {
                _compet = new BLL.compet().GetModel(id);
                List<Model.compet_details> cdlist = new BLL.compet_details().GetModelList("compet_id=" + id);
                // select_stage is the comma-joined list of chosen stage ids, and its length
                // becomes the competition's stage count.
                String[] arrStage = fc["select_stage"].Split(',');//获取所有阶段
                _compet.number = fc["number"];
                _compet.title = fc["title"];
                _compet.sub_title = String.IsNullOrEmpty(fc["sub_title"]) ? "" : fc["sub_title"];
                _compet.stage = arrStage.Length;
                _compet.state = 1;
                _compet.begin_time = Convert.ToDateTime(fc["begin_time"]);
                _compet.end_time = Convert.ToDateTime(fc["end_time"]);
                _compet.max_persons = Convert.ToInt32(fc["max_persons"]);
                // When the upload returned nothing, the stored cover is kept.
                if (!String.IsNullOrEmpty(strFileName))
                {
                    _compet.cover = strFileName;
                }
                _compet.region_limit = Convert.ToInt32(fc["region_limit"]);
                _compet.age_limit = fc["age_limit"];
                _compet.gender_limit = fc["gender_limit"];
                // On the edit path, contents is HTML-decoded before it is stored.
                _compet.contents = HttpUtility.HtmlDecode(fc["contents"]);
                _compet.group_id = fc["group_id"];
                _compet.is_forged = Convert.ToInt32(fc["is_forged"]);
                _compet.is_rank = Convert.ToInt32(fc["is_rank"]);
                _compet.is_qbank = Convert.ToInt32(fc["is_qbank"]);
                int q = 0;

                // The offered stages for the competition's organization, in sort order. Index q in
                // this array must match position q in every item.* list, because the form posted
                // one row per offered stage in this same order.
                JArray examArray = JArray.Parse(ExamType(_compet.group_id));
                String[] arrExamType = new string[examArray.Count];
                var strArrStage = fc["select_stage"].Split(',');
                //获取该大赛所有阶段的详情
                for (int i = 0; i < examArray.Count; i++)
                {
                    arrExamType[i] = examArray[i]["value"].ToString();
                }

                //获取之前存在的阶段
                ArrayList oldStages = new ArrayList();
                foreach (Model.compet_details detail in cdlist)
                {
                    oldStages.Add(detail.exam_type);
                }
                ArrayList newStages = new ArrayList();
                newStages.AddRange(strArrStage);

                q = 0;
                // The sign of Count picks one of three branches, but each gives the same map:
                // stored-only stages map to Delete, stages in both lists to Edit, and newly
                // selected ones to Add. Example: stored 5 and 7 with selected 7 and 9 give 5 to
                // Delete, 7 to Edit and 9 to Add.
                int Count = oldStages.Count - newStages.Count;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                if (Count > 0)//如果之前的阶段大于现在阶段，所以有删除操作，也可能有增加和修改
                {
                    foreach (var item in oldStages)
                    {
                        if (!dic.ContainsKey(item.ToString()))
                        {
                            dic.Add(item.ToString(), ActionEnum.Delete.ToString());
                        }
                    }
                    foreach (var item in newStages)
                    {
                        if (dic.ContainsKey(item.ToString()))
                        {
                            dic[item.ToString()] = ActionEnum.Edit.ToString();
                        }
                        else
                        {
                            dic.Add(item.ToString(), ActionEnum.Add.ToString());
                        }
                    }
                }
                else if (Count == 0)//阶段数相同：修改，换了阶段时删除旧的、增加新的
                {
                    foreach (var item in oldStages)
                    {
                        if (!dic.ContainsKey(item.ToString()))
                        {
                            dic.Add(item.ToString(), newStages.Contains(item) ? ActionEnum.Edit.ToString() : ActionEnum.Delete.ToString());
                        }
                    }
                    foreach (var item in newStages)
                    {
                        if (!dic.ContainsKey(item.ToString()))
                        {
                            dic.Add(item.ToString(), ActionEnum.Add.ToString());
                        }
                    }

                }
                else//之前的阶段少于现在阶段：增加和修改，也可能有删除
                {
                    foreach (var item in newStages)
                    {
                        if (!dic.ContainsKey(item.ToString()))
                        {
                            dic.Add(item.ToString(), ActionEnum.Add.ToString());
                        }
                    }
                    foreach (var item in oldStages)
                    {
                        if (dic.ContainsKey(item.ToString()))
                        {
                            dic[item.ToString()] = ActionEnum.Edit.ToString();
                        }
                        else
                        {
                            dic.Add(item.ToString(), ActionEnum.Delete.ToString());
                        }
                    }
                }


                // Walks the offered stages rather than the map, so a map entry whose stage is not
                // currently offered is never applied.
                for (q = 0; q < arrExamType.Length; q++)
                {
                    string exam = arrExamType[q];
                    if (dic.ContainsKey(exam))//增删改操作只是在字典dic里面存在
                    {
                        Model.compet_details cds = new Model.compet_details();
                        switch (dic[exam])
                        {
                            // The new detail takes category_id and type_id from the competition
                            // loaded above. Each field is read from the q-th entry of its
                            // comma-split list.
                            case "Add":
                                cds.compet_id = id;
                                cds.category_id = _compet.category_id;
                                cds.type_id = _compet.type_id;
                                cds.exam_type = exam;
                                cds.begin_time = Convert.ToDateTime(fc["item.begin_time"].Split(',')[q]);
                                cds.end_time = Convert.ToDateTime(fc["item.end_time"].Split(',')[q]);
                                cds.unit = fc["item.unit"].Split(',')[q];
                                cds.quantity = Convert.ToInt32(fc["item.quantity"].Split(',')[q]);
                                cds.question_amount = Convert.ToInt32(fc["item.question_amount"].Split(',')[q]);
                                cds.test_time = Convert.ToInt32(fc["item.test_time"].Split(',')[q]);
                                cds.join_time = Convert.ToInt32(fc["item.join_time"].Split(',')[q]);
                                cds.tags = fc["item.tags"].Split(',')[q];
                                cds.rank_num = Convert.ToInt32(fc["item.rank_num"].Split(',')[q]);
                                new BLL.compet_details().Add(cds);
                                continue;
                            case "Edit":
                                // Updates the first stored detail with this exam_type, which keeps
                                // its cd_id and compet_id, using the form values at row q.
                                cds = cdlist.Where(a => a.exam_type == exam).ToList()[0];
                                cds.begin_time = Convert.ToDateTime(fc["item.begin_time"].Split(',')[q]);
                                cds.end_time = Convert.ToDateTime(fc["item.end_time"].Split(',')[q]);
                                cds.unit = fc["item.unit"].Split(',')[q];
                                cds.quantity = Convert.ToInt32(fc["item.quantity"].Split(',')[q]);
                                cds.question_amount = Convert.ToInt32(fc["item.question_amount"].Split(',')[q]);
                                cds.test_time = Convert.ToInt32(fc["item.test_time"].Split(',')[q]);
                                cds.join_time = Convert.ToInt32(fc["item.join_time"].Split(',')[q]);
                                cds.tags = fc["item.tags"].Split(',')[q];
                                cds.rank_num = Convert.ToInt32(fc["item.rank_num"].Split(',')[q]);
                                new BLL.compet_details().Update(cds);
                                continue;
                            case "Delete":
                                // Deletes by the cd_id of the first stored detail with this
                                // exam_type.
                                cds = cdlist.Where(a => a.exam_type == exam).ToList()[0];
                                new BLL.compet_details().Delete(cds.cd_id);
                                continue;
                            default:
                                continue;
                        }
                    }
                }
                // The competition row is saved after all its details have been processed.
                new BLL.compet().Update(_compet);
                //生成日志（添加重新建议的信息）
                Dictionary<string, Object> managerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
                // The edit log is written only when manager info is in the session; description
                // and user_id both use its AdminId.
                if (managerInfo != null)
                {
                    Model.cy_compet_log editLog = new Model.cy_compet_log();
                    editLog.action = ActionEnum.Edit.ToString();
                    editLog.add_time = DateTime.Now;
                    editLog.compet_id = id;
                    editLog.description = managerInfo["AdminId"].ToString() + "编辑了" + _compet.title;
                    editLog.user_id = managerInfo["AdminId"].ToString();
                    editLog.group_id = _compet.group_id;
                    new BLL.cy_compet_log().Add(editLog);
                }
                return RedirectToAction("List");
            }
            Model.compet_details cd = new Model.compet_details();
            String[] arryStage = fc["select_stage"].Split(',');//获取所有阶段
            // The create path fixes the category to this controller's category and the template to
            // the Wisdom enum's numeric value.
            _compet.category_id = _competCategory;
            _compet.type_id = 34;
            _compet.number = fc["number"];
            _compet.title = fc["title"];
            _compet.sub_title = String.IsNullOrEmpty(fc["sub_title"]) ? "" : fc["sub_title"];
            _compet.stage = arryStage.Length;
            _compet.state = 1;
            _compet.begin_time = Convert.ToDateTime(fc["begin_time"]);
            _compet.end_time = Convert.ToDateTime(fc["end_time"]);
            _compet.max_persons = Convert.ToInt32(fc["max_persons"]);
            //相对地址不变
            _compet.cover = strFileName;
            _compet.region_limit = Convert.ToInt32(fc["region_limit"]);
            _compet.age_limit = fc["age_limit"];
            _compet.gender_limit = fc["gender_limit"];
            _compet.contents = fc["contents"];
            _compet.group_id = fc["group_id"];
            _compet.templet_id = (int)CompetTemplateEnum.Wisdom;
            // Formatting and re-parsing truncates the current time to whole seconds.
            _compet.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _compet.is_forged = Convert.ToInt32(fc["is_forged"]);
            _compet.is_rank = Convert.ToInt32(fc["is_rank"]);
            _compet.is_qbank = Convert.ToInt32(fc["is_qbank"]);

            //写入数据库返回id
            long competId = new BLL.compet().Add(_compet);

            //生成日志（添加重新建议的信息）
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            Model.cy_compet_log cyLog = new Model.cy_compet_log();
            cyLog.action = ActionEnum.Add.ToString();
            cyLog.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cyLog.compet_id = competId;
            cyLog.description = SessionManagerInfo["AdminId"].ToString() + "添加了" + _compet.title;
            cyLog.user_id = SessionManagerInfo["AdminId"].ToString();
            cyLog.group_id = _compet.group_id;
            new BLL.cy_compet_log().Add(cyLog);

            // Inserts one detail per selected stage id. The row index for the item.* lists is that
            // stage's position in the organization's offered stages.
            foreach (string type in arryStage)//增加阶段详情
            {
                var strdata = JArray.Parse(ExamType(_compet.group_id));
                int i = 0;
                // If the selected id is not among the offered stages, i stays 0 and the first form
                // row's values are used.
                for (int j = 0; j < strdata.Count; j++)
                {
                    if (type == strdata[j]["value"].ToString())
                    {
                        i = j;
                        break;
                    }
                }

                // The same cd instance is refilled on every pass, and each field it sets is
                // overwritten before each Add.
                cd.compet_id = competId;
                cd.category_id = _compet.category_id;
                cd.type_id = _compet.type_id;
                cd.exam_type = type;
                cd.begin_time = Convert.ToDateTime(fc["item.begin_time"].Split(',')[i]);
                cd.end_time = Convert.ToDateTime(fc["item.end_time"].Split(',')[i]);
                cd.unit = fc["item.unit"].Split(',')[i];
                cd.quantity = Convert.ToInt32(fc["item.quantity"].Split(',')[i]);
                cd.question_amount = Convert.ToInt32(fc["item.question_amount"].Split(',')[i]);
                cd.test_time = Convert.ToInt32(fc["item.test_time"].Split(',')[i]);
                cd.join_time = Convert.ToInt32(fc["item.join_time"].Split(',')[i]);
                cd.tags = fc["item.tags"].Split(',')[i];
                cd.rank_num = Convert.ToInt32(fc["item.rank_num"].Split(',')[i]);
                new BLL.compet_details().Add(cd);
            }
            //清空获取的机构值
            Session["SessionGroupInfo"] = "";
            return RedirectToAction("List");
        }

        public ActionResult UserPaper()
        {
            return View();
        }

        /// <summary>
        /// 获取大赛表格
        /// </summary>
        /// <returns></returns>
        public string GetCompetList()
        {
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            // Managers whose AdminType is "1" see every organization's competitions; other
            // managers are limited to their own OrgId.
            string orgCond = SessionManagerInfo["AdminType"].ToString() == "1" ? "" : " and group_id='" + SessionManagerInfo["OrgId"] + "' ";

            // Lists this category's competitions whose state is not 0, newest id first; state 0
            // ones appear in GetRecycleCompetList.
            DataTable dt = new BLL.compet().GetList("category_id='" + _competCategory + "' and state!=0 " + orgCond + " order by compet_id desc").Tables[0];
            dt.Columns.Add("des_compet_id", typeof(String));
            dt.Columns.Add("group_name", typeof(String));
            foreach (DataRow dr in dt.Rows)
            {
                // Adds an encrypted copy of each id for the page to use, and the organization's
                // name.
                dr["des_compet_id"] = DESEncrypt.Encrypt(dr["compet_id"].ToString());
                DataTable tab = new BLL.library().GetLibOrgName("OrgId='" + dr["group_id"].ToString().Replace("'", "''") + "' and Status=0");
                // The name is used only when the library lookup finds the org with Status=0;
                // otherwise it is the fixed fallback text.
                dr["group_name"] = tab.Rows.Count > 0 ? tab.Rows[0]["OrgName"].ToString() : "未知";
            }
            Response.ContentType = "text/json";
            return ExpandMethod.ToJson(dt);
        }

        /// <summary>
        /// 删除大赛
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public string Delete(long id)
        {
            bool success = false;
            _compet = new BLL.compet().GetModel(id);

            //只能删除草稿
            if (_compet.state == 0)
            {
                success = new BLL.compet().Delete(id);
            }

            //生成日志（添加重新建议的信息）
            Model.cy_compet_log cyLog = new Model.cy_compet_log();
            cyLog.action = ActionEnum.Delete.ToString();
            cyLog.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cyLog.compet_id = id;
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            cyLog.description = SessionManagerInfo["AdminId"].ToString() + "删除了" + _compet.title;
            cyLog.user_id = SessionManagerInfo["AdminId"].ToString();
            cyLog.group_id = _compet.group_id;
            if (success)
            {
                new BLL.cy_compet_log().Add(cyLog);
            }

            if (!success)
            {
                return "0";
            }

            return "1";
        }

        /// <summary>
        /// 取消大赛
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public string Cancle(long id, Int32 state)
        {
            //取消/还原大赛
            _compet = new BLL.compet().GetModel(id);
            // state is stored as sent; 0 moves the competition to the recycle list, and any other
            // value restores it to the main list.
            _compet.state = state;
            bool success = new BLL.compet().Update(_compet);

            //生成日志（添加重新建议的信息）
            Model.cy_compet_log cyLog = new Model.cy_compet_log();
            cyLog.action = ActionEnum.Cancle.ToString();
            cyLog.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cyLog.compet_id = id;
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            // The log text records a cancel for state 0 and a restore otherwise. The entry is
            // written whether or not the update succeeded.
            if (state == 0)
            {
                cyLog.description = SessionManagerInfo["AdminId"].ToString() + "取消了" + _compet.title;
            }
            else
            {
                cyLog.description = SessionManagerInfo["AdminId"].ToString() + "还原了" + _compet.title;
            }
            cyLog.user_id = SessionManagerInfo["AdminId"].ToString();
            cyLog.group_id = _compet.group_id;
            new BLL.cy_compet_log().Add(cyLog);

            if (!success)
            {
                return "0";
            }

            return "1";
        }

        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [LoginCheckFilter(IsCheck = false)]
        [HttpPost]
        public ActionResult InfoCode(string code)
        {

            // Encodes code as a QR bitmap through QrCodeOp.
            var bmp = QrCodeOp.QrCodeEncoderUtil(code);
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, global::System.Drawing.Imaging.ImageFormat.Gif);

            // The file name is the current time as a Windows file time, so two calls in the same
            // tick would write the same file.
            string strRamNum = DateTime.Now.ToFileTime().ToString();
            string path = Server.MapPath("~") + "Upload/QRImages/" + strRamNum + ".jpg";

            // The QR folder is created on demand because DeleteCode removes it entirely.
            string dirPath = Server.MapPath("~") + "Upload/QRImages/";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            //存储图片
            bmp.Save(path);
            bmp.Dispose();
            // Returns the site-relative URL of the saved image as plain text.
            var pszCttFilename = "/Upload/QRImages/" + strRamNum + ".jpg";
            return Content(pszCttFilename);
        }

        /// <summary>
        /// 获取大赛编号
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public string GetLetter(string word, string word1)
        {
            string competLetters = string.Empty;
            string competNumber = string.Empty;
            // With an empty word the result is an empty string. word1 is still appended when word
            // is set, even if word1 is empty.
            if (!string.IsNullOrEmpty(word))
            {
                // The prefix is the pinyin codes of both words run together, with spaces and
                // hyphens removed.
                competLetters = Utils.GetPinyinCode(word, true).Replace(" ", "").Replace("-", "") + Utils.GetPinyinCode(word1, true).Replace(" ", "").Replace("-", "");
                // Counts competitions of any category whose number starts with the prefix, with
                // single quotes doubled inside the LIKE pattern.
                DataTable tab = new BLL.compet().GetList(" number like'" + competLetters.Replace("'", "''") + "%'").Tables[0];
                if (tab != null)
                {
                    if (tab.Rows.Count == 0)
                    {
                        competNumber = Utils.DropHTML(competLetters);
                    }
                    else
                    {
                        // A free prefix is returned as is; otherwise the existing count is
                        // appended. Example: prefix ABC with two matching numbers gives ABC2.
                        // DropHTML is applied in both cases.
                        competNumber += Utils.DropHTML(competLetters + tab.Rows.Count);
                    }
                }
                else
                {
                    competNumber = competLetters;
                }

            }
            return competNumber;
        }

        /// <summary>
        /// 标签
        /// </summary>
        /// <returns></returns>
        public ActionResult Mark()
        {
            return View();
        }

        public ActionResult UserList()
        {
            return View();
        }

        public JsonResult CompetUsers()
        {
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            // An empty organization string stands for a manager whose AdminType is "1", passed to
            // the query as no organization restriction.
            string organization = SessionManagerInfo["AdminType"].ToString().Equals("1") ? String.Empty : SessionManagerInfo["OrgId"].ToString();
            DataTable tab = new BLL.compet().QueryCompetInfoByLibraryId(_competCategory, organization).Tables[0];
            List<Object> competList = new List<Object>();
            foreach (DataRow record in tab.Rows)
            {
                // Each row is projected to the few fields the user list needs, with numeric
                // columns converted.
                var item = new { compet_id = Convert.ToInt64(record["compet_id"]), title = record["title"].ToString(), state = Convert.ToInt32(record["state"]), region_limit = Convert.ToInt32(record["region_limit"]), max_persons = Convert.ToInt32(record["max_persons"]) };
                competList.Add(item);
            }
            return Json(competList, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取详细用户明细
        /// </summary>
        /// <param name="competId"></param>
        /// <returns></returns>
        public ActionResult UserDetails(int competId,String exam_type)
        {
            ViewBag.competId = competId;
            ViewBag.exam_type = exam_type;
            return View();
        }

        /// <summary>
        /// 用于查看该大赛得用户明细
        /// </summary>
        /// <param name="competId">大赛ID</param>
        /// <param name="exam_type">大赛阶段</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult CompetUsersDetails(int competId, String exam_type)
        {
            // Rows of entrants for one competition and stage, with no extra ordering clause.
            var dataTable = new BLL.compet_details_users().GetUserDetailList(competId, exam_type, "").Tables[0];

            //实例化compet_details_users表
            List<Object> competDetailsUsersList = new List<Object>();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Reads the entrant's profile by user_id; the projection below uses its first row
                // for name, phone, gender, birthday and address.
                var readerTabel = new BLL.compet_details_users().GetUserMes(dataTable.Rows[i]["user_id"].ToString()).Tables[0];
                // is_win and rank pass through CalculateExamTime, so they read -1 until the
                // stage's end time has passed. The stage title is looked up by exam_type for each
                // row.
                var item = new
                {
                    title = dataTable.Rows[i]["title"].ToString(),
                    sub_title = dataTable.Rows[i]["sub_title"].ToString(),
                    userId = dataTable.Rows[i]["user_id"].ToString(),
                    cd_id = long.Parse(dataTable.Rows[i]["cd_id"].ToString()),
                    name = readerTabel.Rows[0]["Name"].ToString(),
                    phone = readerTabel.Rows[0]["Phone"].ToString(),
                    gender = readerTabel.Rows[0]["Gender"].ToString(),
                    birthday = readerTabel.Rows[0]["Birthday"].ToString(),
                    address = readerTabel.Rows[0]["Address"].ToString(),
                    state = byte.Parse(dataTable.Rows[i]["state"].ToString()),
                    exam_type = new BLL.stage().GetModel(Int64.Parse(dataTable.Rows[i]["exam_type"].ToString())).title,
                    score = decimal.Parse(dataTable.Rows[i]["score"].ToString()),
                    is_win = CalculateExamTime(DateTime.Parse(dataTable.Rows[i]["begin_time"].ToString()), DateTime.Parse(dataTable.Rows[i]["end_time"].ToString()), byte.Parse(dataTable.Rows[i]["is_win"].ToString())),
                    rank = CalculateExamTime(DateTime.Parse(dataTable.Rows[i]["begin_time"].ToString()), DateTime.Parse(dataTable.Rows[i]["end_time"].ToString()), int.Parse(dataTable.Rows[i]["rank"].ToString())),
                    used_time = decimal.Parse(dataTable.Rows[i]["used_time"].ToString())
                };
                competDetailsUsersList.Add(item);
            }

            // The maximum MaxJsonLength lifts the serializer's default length limit, so large
            // entrant lists still serialize.
            JsonResult jsCompetDetailsUsersJson = new JsonResult
            {
                Data = competDetailsUsersList,
                MaxJsonLength = int.MaxValue,
                ContentType = "application/json"
            };

            return jsCompetDetailsUsersJson;
        }

        /// <summary>
        /// Renders the per-stage count page for one competition; its data comes from
        /// CompetStageDetails.
        /// </summary>
        public ActionResult StageDetails(int competId)
        {
            ViewBag.competId = competId;
            return View();
        }

        public JsonResult CompetStageDetails(int competId)
        {
            // Per-stage rows for the competition; the sum below adds the integer in column index 4
            // across every row.
            DataTable dt = new BLL.compet().QueryStageInfoByCompetId(competId).Tables[0];
            //求和
            var num = dt.AsEnumerable().Where(dr => dt.Rows.IndexOf(dr) >= 0).Sum(e => e.Field<int>(4));
            //添加总计
            DataRow dr1 = dt.NewRow();
            dr1["compet_id"] = competId;
            dr1["exam_type"] = "";
            dr1["title"] = "总计";
            dr1["count"] = num;
            dr1["sort"] = 999;
            dt.Rows.Add(dr1);
            List<Object> competDetailsUsersList = new List<Object>();
            foreach (DataRow dr in dt.Rows)
            {
                var item = new { compet_id = Convert.ToInt64(dr["compet_id"]), exam_type = dr["exam_type"].ToString(), title = dr["title"].ToString(), count = Convert.ToInt32(dr["count"]), sort = Convert.ToInt32(dr["sort"]) };
                competDetailsUsersList.Add(item);
            }
            return Json(competDetailsUsersList, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 精确计算周岁
        /// </summary>
        /// <param name="birthDate"></param>
        /// <param name="now"></param>
        /// <returns></returns>
        private int CalculateAgeCorrect(DateTime birthDate, DateTime now)
        {
            // Starts from the year difference and subtracts one when the birthday has not yet come
            // this year. Example: born on the 15th of a month, checked on the 14th of that month,
            // gives one less than the year difference.
            int age = now.Year - birthDate.Year;
            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day))
                age--;
            return age;
        }

        /// <summary>
        /// 字段的替换（用于web端显示的是文字）
        /// </summary>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        private int CalculateExamTime(DateTime bt, DateTime et, int num)
        {
            // Both -1 branches require the end time to be after now, so the result is -1 whenever
            // et is later than now and num otherwise. Example: a stage that ended an hour ago
            // returns num; one ending tomorrow returns -1, whatever bt is.
            int way = 0;
            DateTime now = DateTime.Now;
            if (DateTime.Compare(bt, now) > 0 && DateTime.Compare(et, now) > 0)
            {
                way = -1;
            }
            else if (DateTime.Compare(bt, now) <= 0 && DateTime.Compare(et, now) > 0)
            {
                way = -1;
            }
            else
            {
                way = num;
            }
            return way;
        }

        /// <summary>
        /// 获取考级
        /// </summary>
        /// <returns></returns>
        public string ExamType(string ssOrganization)
        {
            // An empty organization falls back to the first library GetLibrary returns. With no
            // libraries it stays empty, and every stage of the category is listed.
            JArray data = JArray.Parse(GetLibrary());
            if (data.Count > 0 && string.IsNullOrEmpty(ssOrganization))
            {
                ssOrganization = data[0]["value"].ToString();
            }
            JArray arry = new JArray();
            string where = "";
            // Both "" and "all" mean no organization filter; otherwise the value is quoted with
            // single quotes doubled.
            if (ssOrganization != "" && ssOrganization != "all")
            {
                where = " and ssOrganization='" + ssOrganization.Replace("'", "''") + "' ";
            }
            // Only stages with isUse=0 are returned, in sort order. The result is a JSON array of
            // text/value pairs, "[]" when there are none.
            DataTable dt = new BLL.stage().GetList("ssCompet='" + _competCategory + "' " + where + " and isUse=0 order by sort").Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string id = dt.Rows[i]["id"].ToString();
                    string title = dt.Rows[i]["title"].ToString();
                    arry.Add(new JObject(new JProperty("text", title), new JProperty("value", Convert.ToInt32(id))));
                }
            }
            return arry.ToString();
        }

        [HttpPost]
        public ActionResult GetUserGroup(String userGroupName)
        {

            // Answers "1" when an organization with this OrgId exists, whatever its Status, and
            // "0" otherwise; a null name is looked up as empty.
            DataTable tab = new BLL.library().GetLibOrgName("OrgId='" + (userGroupName ?? "").Replace("'", "''") + "'");
            return Json(tab.Rows.Count == 0 ? "0" : "1");
        }

        [HttpPost]
        public bool Back()
        {
            // Forgets the organization picked through GetCdlist.
            Session["SessionGroupInfo"] = "";
            return true;
        }

        /// <summary>
        /// Re-renders the Add form for the organization the user just picked. It follows the same
        /// steps as the Add GET action, but the stage list comes from userGroupName instead of the
        /// stored group.
        /// </summary>
        [HttpPost]
        public ActionResult GetCdlist(String userGroupName, long id = 0)
        {
            long competId = id;
            // Saved so that a following Add GET for a new competition shows this organization's
            // stages.
            Session["SessionGroupInfo"] = userGroupName;
            #region 获取考级机构
            List<SelectListItem> selist = new List<SelectListItem>();
            selist.AddRange((from ExamAdmitEnum myCode in (Enum.GetValues(typeof(ExamAdmitEnum))) select new { myCode, strName = myCode.Description() } into a select new SelectListItem { Text = a.strName, Value = a.myCode.ToString() }));
            #endregion

            List<Model.compet_details> cdlist = new BLL.compet_details().GetModelLists("ccd.compet_id=" + competId + " order by cs.sort");//查询修改的大赛详情
            List<Model.compet_details> nlist = new List<Model.compet_details>();
            var strdata = ExamType(userGroupName);//获取考级
            if (!String.IsNullOrEmpty(strdata))
            {
                JArray arr = JArray.Parse(strdata);
                foreach (var item in arr)
                {
                    Model.compet_details cd = new Model.compet_details();
                    cd.exam_type = item["value"].ToString();
                    cd.category_id = "";
                    cd.join_time = 0;
                    nlist.Add(cd);
                }
            }
            //创建一个JArray数组
            JArray jarray = new JArray();
            if (competId > 0)//如果是修改
            {
                _compet = new BLL.compet().GetModel(competId);
                // On edit, the rendered model shows the picked organization; the stored record is
                // unchanged until the form is posted.
                _compet.group_id = userGroupName;
                if (cdlist.Count > 0)//修改大赛的考级详情大于0
                {
                    foreach (var item in cdlist)
                    {
                        jarray.Add(new JObject(new JProperty("text", new BLL.stage().GetModel(Int64.Parse(item.exam_type)).title), new JProperty("value", int.Parse(item.exam_type))));
                    }
                }
                var query = nlist.Select(obj => new { obj = obj, single = cdlist.Where(a => a.exam_type == obj.exam_type).ToList() }).Select(a => a.single.Count > 0 ? a.single[0] : a.obj).ToList();

                cdlist.Clear();
                cdlist = query;

                foreach (var cd in cdlist)
                {
                    if (cd.cd_id > 0)
                    {
                        cd.begin_time = Convert.ToDateTime(cd.begin_time.ToString());
                        cd.end_time = Convert.ToDateTime(cd.end_time.ToString());
                    }
                }
                ViewBag.PageName = "编辑大赛";
            }
            else
            {
                cdlist.Clear();
                cdlist = nlist;
                jarray.Add(new JObject(new JProperty("text", "请选择"), new JProperty("value", 0)));
                ViewBag.PageName = "创建大赛";
            }
            ViewBag.cdlist = cdlist;//当前需添加的大赛详情
            ViewData["arr"] = jarray.ToString();
            ViewBag.selist = selist;
            if ((Session["SessionManagerInfo"] as Dictionary<string, Object>)["AdminId"].ToString() == "1")
            {
                ViewBag.Admin = "0";
            }
            else
            {
                ViewBag.Admin = "1";
            }
            return View("Add", _compet);
        }

        public string AdmitUnit()
        {
            JArray arry = new JArray();
            foreach (ExamAdmitEnum code in (Enum.GetValues(typeof(ExamAdmitEnum))))
            {
                // Each ExamAdmitEnum member is listed with its Description() as text and the
                // member itself as value.
                arry.Add(new JObject(new JProperty("text", code.Description()), new JProperty("value", code)));
            }
            return arry.ToString();
        }

        public string RegionType()
        {
            JArray arry = new JArray();
            foreach (RegionEnum code in (Enum.GetValues(typeof(RegionEnum))))
            {
                // Regions are listed with the enum's integer as value and its member name as text.
                arry.Add(new JObject(new JProperty("value", (int)code), new JProperty("text", code.ToString())));
            }
            return arry.ToString();
        }

        #region 上传图片到指定文件夹
        /// <summary>
        /// 上传图片到指定文件夹
        /// </summary>
        /// <param name="coverfile">传入的图片路径</param>
        /// <returns></returns>
        public string UploadFile(HttpPostedFileBase coverfile)
        {
            string destFile = "";
            if (coverfile != null)
            {
                // Only jpg, jpeg, png, gif and bmp are accepted, compared in lower case; anything
                // else returns an empty string and saves nothing.
                string extension = Path.GetExtension(coverfile.FileName).TrimStart('.').ToLower();
                if (!new[] { "jpg", "jpeg", "png", "gif", "bmp" }.Contains(extension))
                {
                    return destFile;
                }
                // The stored file name is made from the current date parts, Utils.Number(10) and
                // the original extension.
                string strRamNum = DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + Utils.Number(10) + @"." + extension;
                string sfilePath = Path.Combine(Request.MapPath(@"~/Upload/" + _competCategory + "/" + DateTime.Now.Date.ToString("yyyy-MM-dd")), Path.GetFileName(strRamNum));

                // Files go into a folder per category and per day, created on first use.
                if (!Directory.Exists(Request.MapPath(@"~/Upload/" + _competCategory + "/" + DateTime.Now.Date.ToString("yyyy-MM-dd"))))
                {
                    Directory.CreateDirectory(Request.MapPath(@"~/Upload/" + _competCategory + "/" + DateTime.Now.Date.ToString("yyyy-MM-dd")));
                }
                coverfile.SaveAs(sfilePath);
                // The returned web path mirrors the disk path under the site root; callers store
                // it as the cover.
                destFile = @"/Upload/" + _competCategory + "/" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "/" + Path.GetFileName(strRamNum);
                return destFile;
            }
            else
            {
                return destFile;
            }
        }
        #endregion

        #region 公共方法
        public string GetLibrary()
        {
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            // AdminType "1" lists every library that has Status=0 and has not expired. Other
            // managers see only the library with their own OrgId.
            string strAdmin = SessionManagerInfo["AdminType"].ToString();
            string strOrgId = SessionManagerInfo["OrgId"].ToString();
            JArray jarry = new JArray();
            DataTable dt = new DataTable();
            if (strAdmin == "1")
            {

                dt = new BLL.library().GetLibraryDatas("Status=0 and Expiry>getdate()");
            }
            else
            {

                dt = new BLL.library().GetLibraryDatas("Status=0 and Expiry>getdate() and OrgId=" + strOrgId);

            }
            foreach (DataRow dr in dt.Rows)
            {
                // The output pairs OrgName as text with OrgId as value; ExamType takes the first
                // entry's value as its default organization.
                jarry.Add(new JObject(new JProperty("text", dr["OrgName"].ToString()), new JProperty("value", dr["OrgId"].ToString())));
            }
            return jarry.ToString();
        }
        /// <summary>
        /// 查看大赛
        /// </summary>
        /// <returns></returns>
        public string Megagame(string competId)
        {
            JArray arry = new JArray();

            long competIdValue;
            // A competId that is not a number parses to 0.
            long.TryParse(competId, out competIdValue);
            DataTable dt1 = new BLL.compet_details().GetList("compet_id=" + competIdValue).Tables[0];
            for (int i = 0; i <= dt1.Rows.Count - 1; i++)
            {
                // Lists the stages attached to the competition: each stage's title as text and its
                // numeric id as value.
                arry.Add(new JObject(new JProperty("text", new BLL.stage().GetModel(Int64.Parse(dt1.Rows[i]["exam_type"].ToString())).title), new JProperty("value", int.Parse(dt1.Rows[i]["exam_type"].ToString()))));
            }
            return arry.ToString();
        }
        /// <summary>
        /// 查询阶段
        /// </summary>
        /// <returns></returns>
        public string Getstages(string competId)
        {
            JArray arry = new JArray();
            // The list starts with a placeholder whose value is 0, followed by the Wisdom stages
            // with isUse=0, limited to the manager's organization unless AdminType is "1".
            arry.Add(new JObject(new JProperty("text", "请选择"), new JProperty("value", 0)));
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            string where = SessionManagerInfo["AdminType"].ToString() == "1" ? "" : " and ssOrganization='" + SessionManagerInfo["OrgId"] + "' ";
            DataTable dt = new BLL.stage().GetList("ssCompet='Wisdom'" + where + " and isUse=0 order by sort").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                arry.Add(new JObject(new JProperty("text", dr["title"].ToString()), new JProperty("value", int.Parse(dr["id"].ToString()))));
            }
            return arry.ToString();
        }

        /// <summary>
        /// 清空二维码图片
        /// </summary>
        [HttpPost]
        public void DeleteCode()
        {
            // Removes the whole QR image folder and everything in it; InfoCode recreates it on its
            // next call.
            Directory.Delete(Server.MapPath("/Upload/QRImages"), true);
        }
        #endregion


        #region 统计
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <returns></returns>
        public ActionResult ExportReulst(int competId, String exam_type)
        {
            // Builds an .xls workbook in memory with NPOI HSSF: one header row, then one row per
            // entrant.
            NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.ISheet rows1 = hssfworkbook.CreateSheet("读者信息");
            // NPOI column widths are in 1/256ths of a character, so the first column is 15
            // characters wide.
            rows1.SetColumnWidth(0, 15 * 256);

            Model.compet competModel = new Model.compet();
            competModel = new BLL.compet().GetModel(competId);
            // Rows are ordered by detail id, then higher score first, then shorter used time.
            var dt = new BLL.compet_details_users().GetUserDetailList(competId, exam_type, " order by cd_id,score desc,used_time").Tables[0];
            IRow rowHead = rows1.CreateRow(0);
            rowHead.CreateCell(0).SetCellValue("大赛名称");
            rowHead.CreateCell(1).SetCellValue("用户名");
            rowHead.CreateCell(2).SetCellValue("姓名");
            rowHead.CreateCell(3).SetCellValue("电话");
            rowHead.CreateCell(4).SetCellValue("性别");
            rowHead.CreateCell(5).SetCellValue("大赛阶段");
            rowHead.CreateCell(6).SetCellValue("成绩");
            rowHead.CreateCell(7).SetCellValue("用时");
            rowHead.CreateCell(8).SetCellValue("排名");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Profile lookup per entrant; only its first row is read.
                var dt1 = new BLL.compet_details_users().GetUserMes(dt.Rows[i]["user_id"].ToString()).Tables[0];
                IRow row = rows1.CreateRow(i + 1);

                row.CreateCell(0).SetCellValue(dt.Rows[i]["title"].ToString());
                row.CreateCell(1).SetCellValue(dt.Rows[i]["user_id"].ToString());
                row.CreateCell(2).SetCellValue(dt1.Rows[0]["Name"].ToString());
                row.CreateCell(3).SetCellValue(dt1.Rows[0]["Phone"].ToString());
                // Gender "1" and "2" map to the two labels, and any other value maps to the third.
                var gender = dt1.Rows[0]["Gender"].ToString() == "1" ? "男" : dt1.Rows[0]["Gender"].ToString() == "2" ? "女" : "保密";
                row.CreateCell(4).SetCellValue(gender);
                string competStage = new BLL.stage().GetModel(Int64.Parse(dt.Rows[i]["exam_type"].ToString())).title;
                row.CreateCell(5).SetCellValue(competStage);
                row.CreateCell(6).SetCellValue(dt.Rows[i]["score"].ToString());
                row.CreateCell(7).SetCellValue(dt.Rows[i]["used_time"].ToString());
                row.CreateCell(8).SetCellValue(dt.Rows[i]["rank"].ToString());
            }
            MemoryStream ms = new MemoryStream();
            hssfworkbook.Write(ms);
            // The stream is rewound so the File result sends the workbook from its first byte.
            ms.Seek(0, SeekOrigin.Begin);

            return File(ms, "application/vnd.ms-excel", "人员信息列表.xls");
        }

        public ActionResult ExportCompetInfo(string compet_id)
        {
            // The id string is converted as a 32-bit integer and then widened.
            long competId = Convert.ToInt32(compet_id);

            Model.compet competModel = new BLL.compet().GetModel(competId);

            // A null action result makes MVC send an empty response, both here and when there is
            // no data to export.
            if (competModel == null)
            {
                return null;
            }
            //excel标题
            string stitle = competModel.title + (string.IsNullOrEmpty(competModel.sub_title) ? "" : ("-" + competModel.sub_title));
            //获取数据
            var dt = new BLL.compet_details_users().getExportInfo(" compet_id=" + competId, " score desc,used_time");
            if (dt.Rows.Count <= 0)
            {
                return null;
            }
            // Building the workbook is handed to ExportInfoController.export, with the competition
            // title (plus subtitle when present) and a sheet name.
            MemoryStream ms = new API.ExportInfoController().export(dt, stitle, "全部数据", 10);
            if (ms == null)
            {
                return null;
            }
            return File(ms, "application/vnd.ms-excel", "大赛结果.xls");
        }

        #endregion

        public ActionResult Recycle()
        {
            return View();
        }

        /// <summary>
        /// 获取已取消的大赛表格
        /// </summary>
        /// <returns></returns>
        public string GetRecycleCompetList()
        {
            Dictionary<string, Object> SessionManagerInfo = (Session["SessionManagerInfo"] as Dictionary<string, Object>);
            string orgCond = SessionManagerInfo["AdminType"].ToString() == "1" ? "" : " and group_id='" + SessionManagerInfo["OrgId"] + "' ";

            // Same output as GetCompetList, but it lists only state 0 competitions: the canceled
            // ones, which are the only ones Delete will remove.
            DataTable dt = new BLL.compet().GetList("category_id='" + _competCategory + "' and state=0 " + orgCond + " order by compet_id desc").Tables[0];
            dt.Columns.Add("des_compet_id", typeof(String));
            dt.Columns.Add("group_name", typeof(String));
            foreach (DataRow dr in dt.Rows)
            {
                dr["des_compet_id"] = DESEncrypt.Encrypt(dr["compet_id"].ToString());
                DataTable tab = new BLL.library().GetLibOrgName("OrgId='" + dr["group_id"].ToString().Replace("'", "''") + "' and Status=0");
                dr["group_name"] = tab.Rows.Count > 0 ? tab.Rows[0]["OrgName"].ToString() : "未知";
            }
            Response.ContentType = "text/json";
            return ExpandMethod.ToJson(dt);
        }
    }
}
