/*
 * Serves as a static front for the user, user-group, wall-configuration, host-configuration and
 * language stores: each static method passes its arguments to one shared helper and returns that
 * helper's result unchanged. The helpers live in static fields, so every caller works against the
 * same objects and whatever state they hold. Several fields are public, so callers can also use
 * those helpers directly.
 */
using VWC.DB;

namespace VWC
{
    using lang;
    public class DBHelper
    {
        public DBHelper()
        { }


        /// <summary>
        /// These are created once, when the class is first initialized; a helper whose constructor
        /// throws makes every member of DBHelper unusable.
        /// </summary>
        public static DBUsers dbUsers = new DBUsers();
        static DBUserGroup dbUserGroup = new DBUserGroup();
        public static DBWallConfig dbWallConfig = new DBWallConfig();
        public static DBScreenAddr dbScreenAddr = new DBScreenAddr();
        static INIHostConfig dbHostConfig = new INIHostConfig();
        /// <summary>
        /// Backs EditHostConfig and HostConfigList, so an edit and a later listing go through this
        /// same instance.
        /// </summary>
        static INIHostConfig hostConfig = new INIHostConfig();
        public static INIHelper iniHelper = new INIHelper("Config.ini");
        public static LanguageHelper languageHelper = new LanguageHelper("lang\\");
        public static DBSetting dbSetting = new DBSetting();
        public static DBSettingItems dbSettingItems = new DBSettingItems();
        public static Matrix.MatrixHelper matrixHelper = new Matrix.MatrixHelper("matrix\\");
        public static COM.ProtocolHelper protocolHelper = new COM.ProtocolHelper("protocol\\");
        public static DBMatrix dbMatrix = new DBMatrix();
        public static DBDoItWithTimer doItWithTimer = new DBDoItWithTimer();
        public static DBDoIt dbDoIt = new DBDoIt();

        /// <summary>
        /// The mobile flag is passed through unchanged; the group store builds the returned string.
        /// </summary>
        public static string MenuList(string groupId,bool mobile = false)
        {
            return dbUserGroup.GroupList(groupId,mobile);
        }

        /// <summary>
        /// The returned User comes from the user store, which decides what a failed match yields.
        /// </summary>
        public static User CheckUser(string id,string pwd)
        { 
            return dbUsers.CheckUser(id, pwd);
        }

        public static string UserList(){
            return dbUsers.GetList();
        }

        public static string WallConfigList()
        {
            return dbWallConfig.GetList();
        }
        public static bool WallConfigExist(string wallId)
        {
            return dbWallConfig.Exist(wallId);
        }
        public static bool AddWallConfig(string wallId, string wallName, string port, int hz)
        {
            return dbWallConfig.Add(wallId, wallName, port, hz);
        }
        public static bool EditWallConfig(string wallId, string wallName, string port, int hz)
        {
            return dbWallConfig.Edit(wallId, wallName, port, hz);
        }
        public static bool DelWallConfig(string wallId, string wallName, string port, int hz)
        {
            return dbWallConfig.Del(wallName);
        }

        public static bool AddUser(string id, string pwd, string group)
        {
            return dbUsers.AddUser(id,pwd,group);
        }

        public static bool DelUser(string id, string pwd, string group) {
            return dbUsers.DelUser(id, pwd, group);
        }

        public static bool EditUser(string id, string pwd, string group)
        {
            return dbUsers.EditUser(id,pwd,group);
        }

        public static bool EditHostConfig(string ip,string port){
            return hostConfig.Edit(ip,port);
        }

        public static string HostConfigList() {
            return hostConfig.getList();
        }

        /// <summary>
        /// Looks up a text by key through the shared language helper built over the lang folder.
        /// </summary>
        public static string GetLang(string key)
        {
            return languageHelper.getIt(key);
        }
    }
}
