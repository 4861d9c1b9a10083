/*
 * One wall group's data: a name, a port, and per-screen command values keyed by command text.
 */
using System.Collections.Generic;

namespace VWC.COM
{
    public class ScreenWallData
    {
        public string Name;
        public string Port;
        public Dictionary<string, ScreenData> screenData = new Dictionary<string, ScreenData>();

        public class ScreenData
        {
            public string Name;
            public Dictionary<string, string> commandVals = new Dictionary<string, string>();
        }
    }
}
