/*
 * Lists competition log entries as JSON for the admin grid and deletes them in bulk through
 * BLL.cy_compet_log. GetCompetLogTojson flattens the first table of the BLL result into a JSON
 * array. AllDelele deletes each id in a comma list and reports how many it reached.
 */
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JaltaNex.Web.Controllers.Admin.Content
{
    public class CompetLogController : Controller
    {
        public ActionResult List()
        {
            
            return View();
        }
        public string GetCompetLogTojson()
        {
            DataTable dt = new BLL.cy_compet_log().GetCompetLog().Tables[0];
            JArray ja = new JArray();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // id and compet_id are converted to int. The stored action name is parsed back
                // into ActionEnum and replaced by its Description() text, so a name ActionEnum
                // does not define makes Enum.Parse throw.
                JObject logItem = new JObject(new JProperty("id", Convert.ToInt32(dt.Rows[i]["id"])),
                        new JProperty("compet_id", Convert.ToInt32(dt.Rows[i]["compet_id"])),
                        new JProperty("user_id", dt.Rows[i]["user_id"]),
                        new JProperty("group_id", dt.Rows[i]["group_id"]),
                        new JProperty("action", ((ActionEnum)Enum.Parse(typeof(ActionEnum), dt.Rows[i]["action"].ToString())).Description()),
                        new JProperty("description", dt.Rows[i]["description"]),
                        new JProperty("add_time", dt.Rows[i]["add_time"]),
                        new JProperty("title", dt.Rows[i]["title"]));
                
                ja.Add(logItem);
            }
            Response.ContentType = "text/json";
            return ja.ToString();
        }

        public string AllDelele(string ids)
        {
            ids = ids.TrimEnd(',');
            int  success = 0;
            // Trailing commas are trimmed and empty entries dropped, so "3,5," and "3,,5" both
            // delete ids 3 and 5. A non-numeric id makes long.Parse throw, and deletions done
            // before it stay done.
            string[] idArray = ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < idArray.Length; i++)
            {
                new BLL.cy_compet_log().Delete(long.Parse(idArray[i]));
                success++;
            }

            // success counts every id the loop reached. The JSON key is spelled "Succsee", and
            // callers must read it under that name.
            JObject json = new JObject(new JProperty("Succsee", success));
            return json.ToString();
        }
    }
}
