/*
 * Stage row with an int id; only sort is nullable, so it alone can stay null.
 */
namespace JaltaNex.Model
{
    /// <summary>
    /// 大赛阶段
    /// </summary>
    public class stage
    {
        public int id { get; set; }
        public string ssCompet { get; set; }
        public string ssOrganization { get; set; }
        public string title { get; set; }
        public int isUse { get; set; }
        public int? sort { get; set; }
        public int isDel { get; set; }
    }
}
