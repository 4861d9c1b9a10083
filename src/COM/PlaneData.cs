/*
 * Caches values read from screens through dsr, keyed by wall group, then by wall and screen ids in
 * one shared screenData dictionary, then by command. getVal always reads from dsr and stores the
 * reply, null included, overwriting any earlier value. readVal only looks in the cache and returns
 * null when any key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VWC.COM
{
    public class PlaneData
    {
        public Dictionary<string, ScreenWallData> WallGroupDatas = new Dictionary<string, ScreenWallData>();

        public DataSendReveiver dsr;
        public string getVal(string wallG, string wall,string screen, string cmd)
        {
            string val = dsr.getVal(cmd,screen);
            saveVal(wallG,wall, screen, cmd, val);
            return val;
        }
        /// <summary>
        /// Both the wall id and the screen id become keys of the same screenData dictionary. Values
        /// are stored only under the screen key, but readVal finds them only if the wall entry also
        /// exists. When wall equals screen, the second check skips the duplicate add.
        /// </summary>
        void saveVal(string wallG,string wall, string screen, string cmd, string val)
        {
            System.Console.WriteLine("PlaneData saveVal [{0}:{1}]", cmd,val);
            if (!WallGroupDatas.Keys.Contains(wallG))
            {
                WallGroupDatas.Add(wallG,new ScreenWallData());
            }
            if (!WallGroupDatas[wallG].screenData.Keys.Contains(wall))
            {
                WallGroupDatas[wallG].screenData.Add(wall, new ScreenWallData.ScreenData());
            }
            if (!WallGroupDatas[wallG].screenData.Keys.Contains(screen))
            {                
                WallGroupDatas[wallG].screenData.Add(screen, new ScreenWallData.ScreenData());
            }

            if (!WallGroupDatas[wallG].screenData[screen].commandVals.Keys.Contains(cmd))
            {
                WallGroupDatas[wallG].screenData[screen].commandVals.Add(cmd, val);
            }
            else
            {
                WallGroupDatas[wallG].screenData[screen].commandVals[cmd] = val;
            }
        }

        public string  readVal(string wallG,string wall, string screen, string cmd)
        {
            string val = null;
            if(WallGroupDatas.Keys.Contains(wallG)&&WallGroupDatas[wallG].screenData.Keys.Contains(wall)&&WallGroupDatas[wallG].screenData.Keys.Contains(screen)&&WallGroupDatas[wallG].screenData[screen].commandVals.Keys.Contains(cmd))
            {
                val = WallGroupDatas[wallG].screenData[screen].commandVals[cmd];
            }
            return val;
        }


        
    }
}
