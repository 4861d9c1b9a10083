/*
 * Reply envelope serialized to JSON for pages: a name, the command, a state and the data.
 */
namespace VWC.DB
{
    /// <summary>
    /// 页面请求的应答：Data 为列表或数组
    /// </summary>
    public class Team
    {
        public string Name;
        public string cmd;
        public string state;
        public dynamic Data;
    }
}
