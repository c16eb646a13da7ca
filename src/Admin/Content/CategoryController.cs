/*
 * Serves the admin pages for content categories. Index, List, Add and Edit return views, and the
 * other actions answer script calls with JSON, a plain number, a string or a redirect. Every data
 * operation goes through a new BLL.category, so the controller keeps no state between requests.
 * Add and Edit share the "Add" view and differ only in ViewBag.Action. DoPost then receives that
 * value back as id and uses it to choose between insert and update.
 */
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Web.Controllers.Admin.Content
{
    public class CategoryController : Controller
    {
        // GET: Category
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult List()
        {
            return View();
        }
        public JsonResult GetCateList()
        {
            List<category> list = new BLL.category().GetModelList("");
            return Json(list,JsonRequestBehavior.AllowGet);
        }


        public ActionResult Add()
        {
            // Defaults for a new category: albums and attachments on, 10 items per page, sort 99,
            // and an empty title and category_id for the form to fill.
            category model = new category() { is_albums = 1, is_attach = 1, page_size = 10, sort = 99, title = string.Empty, category_id = string.Empty };
            ViewBag.Action = ActionEnum.Add;
            return View(model);
        }
        
        public ActionResult Edit(string id)
        {
            category model = new BLL.category().GetModel(id);
            ViewBag.Action = ActionEnum.Edit;
            // Reuses the Add view with the loaded category, and ViewBag.Action set to Edit tells
            // the view which mode it is in.
            return View("Add", model);

        }


        /// <summary>
        /// 增加、修改
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public  ActionResult DoPost(string id)
        {

            // For the two checkbox fields, any non-empty posted value gives 1, and an absent or
            // empty field gives 0.
            category model = new category()
            {
                category_id = Requests.GetFormString("category_id"),
                title = Requests.GetFormString("title"),
                is_albums = Requests.GetFormString("is_albums") == string.Empty ? 0 : 1,
                is_attach = Requests.GetFormString("is_attach") == string.Empty ? 0 : 1,
                page_size = Requests.GetFormInt("page_size"),
                sort = Requests.GetFormInt("sort"),
            };

            // Only an id equal to the name of ActionEnum.Add inserts. Every other value updates
            // the row identified by the posted category_id.
            if (id.Equals(ActionEnum.Add.ToString()))
            {
                new BLL.category().Add(model);
                return RedirectToAction("List");
            }

            new BLL.category().Update(model);
            return RedirectToAction("List");

        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="cateId">id</param>
        /// <returns></returns>
        public int Delete(string cateId)
        {
            bool result = new BLL.category().Delete(cateId);
            if (!result)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="cateIds">id</param>
        /// <returns></returns>
        public string AllDel(string cateIds)
        {
            // Each comma-separated id is deleted on its own, so one failure does not stop the
            // rest. For "a,b,c" with only b failing, the reply is {"Success":2,"Failure":1}.
            string[] Str_Id = cateIds.Split(',');
            int Success = 0;
            int Failure = 0;
            bool Result;
            for (int i = 0; i < Str_Id.Length; i++)
            {
                Result = new BLL.category().Delete(Str_Id[i]);
                if (Result)
                {
                    Success = Success + 1;
                }
                else
                {
                    Failure = Failure + 1;
                }
            }
            JObject json = new JObject(
                         new JProperty("Success", Success),
                         new JProperty("Failure", Failure)
                         );


            return json.ToString();
        }

        /// <summary>
        /// 保存修改排序
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string AllSave()
        {

            // jsonData must be a JSON array of category objects, and each element is deserialized
            // and updated in turn. "1" is returned only after all of them, so an exception part
            // way through leaves the earlier updates in place.
            JArray job = JArray.Parse(Requests.GetFormString("jsonData"));
            foreach (var item in job)
            {
                category model = ExpandMethod.FromJson<category>(item.ToString());
                new BLL.category().Update(model);
            }
            return "1";
        }

        [HttpPost]
        public string GetCateId(FormCollection fc)
        {
            // The title comes from the form field "mytitle", not from fc. An empty or missing
            // title returns an empty string without calling Utils.GetPinyinCode.
            string title = Request.Form["mytitle"];
            string str = string.Empty;
            if (!string.IsNullOrEmpty(title))
            {
                str = Utils.GetPinyinCode(title, false);
            }
            return str;
        }
    }
}
