/*
 * Holds a partial exam API controller. Its helpers generate test "robot" user accounts, score
 * answered papers, work out which exam sections come next and format durations. It also has two
 * endpoints: one checks competition eligibility and one returns a question group as JSON. Robot
 * reads a count from app settings, asks CreateName for that many name/pinyin pairs and inserts one
 * user per pair. The endpoints read ParamsBody, build SQL WHERE fragments and query through
 * business-layer objects held in fields shared across the partial class.
 */
#region
using JaltaNex.BLL;
using JaltaNex.Common;
using JaltaNex.Common.Enums;
using JaltaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web.Http;
using System.Web.Script.Serialization;
using JsonConvert = Newtonsoft.Json.JsonConvert;
#endregion
namespace JaltaNex.Web.Controllers.API
{
    public partial class ExamController : CustomApiController
    {
        /// <summary>
        /// Business-layer accessors are created with each controller instance and are available to
        /// every part of the partial class.
        /// </summary>
        private readonly JaltaNex.BLL.compet _bCompet = new JaltaNex.BLL.compet();
        private readonly JaltaNex.BLL.compet_details _bCompetDetails = new JaltaNex.BLL.compet_details();
        private readonly JaltaNex.BLL.papers _bPapers = new JaltaNex.BLL.papers();
        private readonly JaltaNex.BLL.paper_details _bPaperDetails = new JaltaNex.BLL.paper_details();
        private readonly JaltaNex.BLL.compet_details_users _bCompetDetailsUsers = new JaltaNex.BLL.compet_details_users();
        private readonly JaltaNex.BLL.files _bFiles = new JaltaNex.BLL.files();

        #region 写死
        /// <summary>
        /// Requires compet_id and cd_id in the request body and reports ErrorCode.ParamError naming
        /// whichever is missing.
        /// </summary>
        private void CheckParamForRobotTest()
        {
            //验证
            if (string.IsNullOrEmpty(ParamsBody.compet_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{compet_id}");
            }
            if (string.IsNullOrEmpty(ParamsBody.cd_id.ToString()))
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{cd_id}");
            }
        }
        /// <summary>
        /// 创建姓名
        /// </summary>
        /// <param name="num">姓名个数</param>
        /// <returns></returns>
        public Dictionary<string, string> CreateName(int num)
        {
            // Keys are generated names and values their pinyin. Uniqueness is checked on the
            // pinyin, so two names spelled alike in pinyin cannot both be kept.
            Dictionary<string, string> names = new Dictionary<string, string>();
            Random r = new Random();
            var xingshi = ("李,王,张,刘,陈,杨,赵,黄,周,吴,徐,孙,胡,朱,高,林,何,郭,马,"
             + "罗,梁,宋,郑,谢,韩,唐,冯,于,董,萧,程,曹,袁,邓,许,傅,沈,曾,彭,吕,苏,卢,蒋,蔡,"
             + "贾,丁,魏,薛,叶,阎,余,潘,杜,戴,夏,钟,汪,田,任,姜,范,方,石,"
             + "姚,谭,廖,邹,熊,金,陆,郝,孔,白,崔,康,毛,邱,秦,江,史,顾,侯,邵,孟,"
             + "龙,万,段,钱,汤,尹,黎,易,常,武,乔,贺,赖,龚,文,庞,樊,兰,殷,施,陶,"
             + "洪,翟,安,颜,倪,严,牛,温,芦,季,俞,章,鲁,葛,"
             + "伍,韦,申,尤,毕,聂,丛,焦,向,柳,邢,路,岳,齐,沿,梅,莫,庄,辛,管,祝,左,"
             + "涂,时,舒,关,苗,凌,费,纪,靳,盛,童,欧,甄,项,曲,成,游,阳,裴,席,卫,查,屈,鲍,位,"
             + "霍,甘,景,薄,单,包,司,柏,宁,柯,阮,桂,闵,欧阳,解,强,柴,华,车,冉,房,"
             + "边,辜,吉,饶,刁,瞿,古,米,池,滕,晋,苑,邬,臧,"
             + "皇甫,公孙,慕容,长孙,宇文,司徒,拓跋,轩辕,令狐,百里,呼延,司徒,"
             + "封,冼,楚,宗,薄,"
             + "习,东郭,太史,端木,上官,司马,东方,独孤,南宫,夏侯,诸葛,尉迟,公羊,公伯,西门,澹台,")
             .Split(',');
            // Colliding draws are discarded and drawing repeats, so num must not exceed the
            // distinct pinyin spellings the pools can yield. A num of zero or less returns an
            // empty dictionary.
            while (names.Count < num)
            {
                // Random.Next excludes its upper bound, so start is a valid index into the
                // character pool and length is 1 or 2.
                int start = r.Next(0, "刚强仁发民国忠艺文德志智辉华军生裕健炎宏毅坚石超鹏亮锦家春磊勇正东南斌武奎秋鑫伦朋隆宝靖俊杰友祖颂小宇兴波荣峰祥思振海凯远汉桥松柏利大宁晓军明泽培太博燕虹菁丽娟莘苹红玉妙丹芸香蕾兰慧玲静茹怡紫花华芳芬".Length);
                int length = r.Next(1, 3);
                // At the last index a length of 2 would run past the end and make Substring throw,
                // so length drops to 1.
                if (start == "刚强仁发民国忠艺文德志智辉华军生裕健炎宏毅坚石超鹏亮锦家春磊勇正东南斌武奎秋鑫伦朋隆宝靖俊杰友祖颂小宇兴波荣峰祥思振海凯远汉桥松柏利大宁晓军明泽培太博燕虹菁丽娟莘苹红玉妙丹芸香蕾兰慧玲静茹怡紫花华芳芬".Length - 1)
                {
                    length = 1;
                }
                // The name is a surname, which may be compound, plus one or two pool characters;
                // start 5 with length 2 takes the characters at indexes 5 and 6. The surname list
                // ends with a comma, so Split also yields one empty entry that can be drawn.
                var item = xingshi[r.Next(0, xingshi.Length)] + "刚强仁发民国忠艺文德志智辉华军生裕健炎宏毅坚石超鹏亮锦家春磊勇正东南斌武奎秋鑫伦朋隆宝靖俊杰友祖颂小宇兴波荣峰祥思振海凯远汉桥松柏利大宁晓军明泽培太博燕虹菁丽娟莘苹红玉妙丹芸香蕾兰慧玲静茹怡紫花华芳芬".Substring(start, length);
                // This pinyin becomes user_id in Robot, so the uniqueness check keeps ids distinct
                // within one batch.
                var pinyin = Utils.GetPinyinCode(item, true);
                if (!names.ContainsValue(pinyin))
                {
                    names[item] = pinyin;
                }
            }
            return names;
        }

        /// <summary>
        /// 创建机器人
        /// </summary>
        private void Robot()
        {
            // A missing RobotNum gives Convert.ToInt32(null) = 0, so no users are created. A
            // non-numeric value throws FormatException.
            int num = Convert.ToInt32(ConfigurationManager.AppSettings["RobotNum"]);
            var names = CreateName(num);
            try
            {
                foreach (var name in names.Keys)
                {
                    JaltaNex.Model.users users = new JaltaNex.Model.users();

                    // The pinyin key serves as the login id, while the name fills real_name and
                    // nickname.
                    users.user_id = names[name];
                    // Builds 11 digits: "13", one digit, then eight digits, e.g. "13" + 5 +
                    // 12345678 = "13512345678".
                    users.mobile_phone = "13" + new Random().Next(0, 10) + new Random().Next(10000000, 99999999);
                    users.id_card = "Robot";
                    users.email = "Robot@qq.com";
                    users.password = Utils.MD5("123456");
                    users.secret_key = "";
                    users.group_id = "robot";
                    users.real_name = name;
                    users.nickname = name;
                    users.qq = "";
                    users.gender = (new Random().Next(0, 2) == 1 ? "男" : "女");
                    // Next(1, 27) picks a cover image numbered 1 to 26.
                    users.avatar = "../../Content/images/cover/" + new Random().Next(1, 27) + ".jpg";
                    users.qr_code = "";
                    users.exp = 0;
                    users.level = 0;
                    users.province_id = 9;
                    users.city_id = 73;
                    users.district_id = 0;
                    users.point = 0;
                    users.units = "示例图书馆";
                    users.school = "";
                    users.grade = "";
                    users.classes = "";
                    users.user_type = UserGroupTypeEnum.Student.ToString();
                    users.status = 1;
                    users.is_online = 0;
                    users.address = "示例图书馆";
                    users.reg_ip = "127.0.0.1";
                    users.login_ip = "127.0.0.1";
                    users.profile = "";
                    // The round trip through a seconds-precision string drops the sub-second part
                    // of the timestamp.
                    users.birthday = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    users.login_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    users.expiry_date = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    users.add_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    users.update_time = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Users are inserted one at a time. Any failure is rethrown by the bare throw
                    // with its original stack trace.
                    new JaltaNex.BLL.users().Add(users);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        //获取分数
        private decimal GetScore(long cdId, List<JaltaNex.Model.paper_details> paperDetailses)
        {
            // Returns a 0–100 percentage of correct answers; an empty list returns 0 before any
            // division by zero.
            int questionNum = paperDetailses.Count;
            if (questionNum == 0)
            {
                return 0;
            }
            double score = (questionNum) * 10.0;
            // Each question is worth 10, so this is right/total*100; 7 right of 9 gives 77.78,
            // which rounds to 78.
            decimal rightscore = Convert.ToDecimal(paperDetailses.Count(p => p.is_right == 1) * 10.0 / score * 100.0);
            // Math.Round uses banker's rounding by default: 1 right of 8 gives 12.5, which rounds
            // to 12.
            return Math.Round(rightscore, 0);
        }
        //获取题目
        private JaltaNex.Model.questions GetQuestions(long questionsId)
        {
            return new JaltaNex.BLL.questions().GetModel(questionsId);
        }

        /// <summary>
        /// For each entry whose exam_type matches, it appends the next entry's type, or the matched
        /// type itself if it is last, plus a comma. With types A,B,C and pass "", examType B gives
        /// "C," and C gives "C,". No match leaves pass unchanged.
        /// </summary>
        private string GetAccess(List<JaltaNex.Model.compet_details> list, string examType, string pass)
        {
            for (int i = 0; i < list.Count; i++)
            {
                //当前科目不是最后一科
                if (list[i].exam_type == examType && i + 1 <= list.Count - 1)
                {
                    pass = pass + list[i + 1].exam_type + ",";

                }
                else if (list[i].exam_type == examType && i == list.Count - 1)
                {
                    pass = pass + list[i].exam_type + ",";
                }
            }
            return pass;
        }

        /// <summary>
        /// 秒转为分钟
        /// </summary>
        /// <param name="second"></param>
        /// <returns></returns>
        private string GetMinuteForSecond(decimal? second)
        {
            // A null second fails this comparison and reaches the parse below, where an empty
            // string makes decimal.Parse throw FormatException.
            if (second < 60)
            {
                return second.ToString();
            }
            // Whole minutes plus the remainder with no seconds unit: 125 gives "2分5" and 90.5
            // gives "1分30.5".
            return Math.Floor(decimal.Parse(second.ToString()) / 60) + "分" + second % 60;
        }
        #endregion
        #region API

        /// <summary>
        /// 是否可以参赛？
        /// </summary> 
        /// <returns></returns>
        public string zstsg()
        {
            // The current competition is excluded from the lookup, so entries in it do not count
            // against the user.
            long competId = Convert.ToInt32(ParamsBody.compet_id.ToString());
            string userid = ParamsBody.user_id.ToString();
            // competids is a comma-separated list placed verbatim into the IN clause.
            var arr = ConfigurationManager.AppSettings["competids"];
            if (string.IsNullOrEmpty(arr))
                return ErrorMessge("100", "不需要判断的大赛组");
            // Doubling single quotes keeps user_id inside its SQL string literal.
            var whereStr = " compet_id in (" + arr + ")  and user_id='" + userid.Replace("'", "''") + "' and compet_id <>" + competId;
            DataTable dt= _bCompetDetailsUsers.GetList(whereStr).Tables[0];
            // Code 101 means no entry exists in another listed competition; 102 means one does.
            if (dt == null || dt.Rows.Count == 0)
                return ErrorMessge("101", "可以参加");
            return ErrorMessge("102", "已参加过其中一场");
        }
        /// <summary>
        /// 是否可开始指定题目组考试？
        /// </summary> 
        /// <returns></returns>
        public string zstsgItem(string typeids = "1043,1044,1045")
        {
            // Keeps only entries that parse as long, so "1043, x,1044" becomes "1043,1044". If
            // none survive, the IN list is empty.
            typeids = string.Join(",", (typeids ?? string.Empty).Split(',').Select(id => id.Trim()).Where(id => { long n; return long.TryParse(id, out n); }).ToArray());
            //1、获取指定组题目
            var whereStr = " t.type_id in(" + typeids + ") and q.status=6 ";
            var dt = new JaltaNex.BLL.questions().GetListOfQuestionsAndAnswer(0, whereStr, "t.type_id,q.question_id").Tables[0];
            Hashtable ha = new Hashtable();
            List<Hashtable> list = new List<Hashtable>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A fresh Hashtable per row keeps each list entry separate; the one created before
                // the loop is replaced unused.
                ha = new Hashtable();
                ha["typetitle"] = dt.Rows[i]["type_title"];
                ha["question"] = dt.Rows[i]["question"];
                ha["option"] = dt.Rows[i]["option"];
                list.Add(ha);
            }
            JavaScriptSerializer js = new JavaScriptSerializer();
            // The list becomes a JSON string placed as the text value of msg, so clients must
            // parse msg a second time.
            var json = js.Serialize(list);
            // The response has the shape head{code, msg, version}, with code always "200" here.
            return new JObject(new JProperty("head", new JObject(
            new JProperty("code", "200"),
            new JProperty("msg", json),
            new JProperty("version", Version)))).ToString();
        }
        #endregion
    }

}
