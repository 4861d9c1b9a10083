/*
 * Builds the runtime set of video-wall screen port instances and matrix port instances from JSON
 * configuration read through DBHelper, and routes text or byte commands to them. Init clears the
 * shared port helper, rebuilds the wall-group map and the screen instances, then builds the
 * controlled matrix instances and starts them. Calling Init again closes the old screen ports
 * before replacing them. The send methods find targets by screen name, group name or all groups
 * through findSCOM, stop at the first failed send, and report errors through msg rather than by
 * throwing. ToString renders the current instances as an HTML fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using VWC.DB;

namespace VWC.SysInfo
{
	/// <summary>
	/// 系统配置相关
	/// </summary>
	public class SystemInfo
	{
		/// <summary>
		/// 创建系统所有相互独立的拼接屏实例
		/// </summary>
		public List<COM.ScreenCOM> COMs = new List<COM.ScreenCOM>( );
		/// <summary>
		/// 屏幕配置数据
		/// </summary>
		public string ScreenComs;
		/// <summary>
		/// 墙组配置数据
		/// </summary>
		public string WallGroup;

		/// <summary>
		/// Holds the error text of the most recent failed operation: the failing instance's msg, an
		/// exception message, or "timeout" from a wait. Successful calls leave it unchanged, so
		/// read it only after a false return.
		/// </summary>
		public string msg;

		/// <summary>
		/// 创建系统所有相互独立的矩阵实例,通道列表
		/// </summary>
		public List<COM.MatrixCOM> MatrixCOMs = new List<COM.MatrixCOM>( );
		/// <summary>
		/// 墙组列表
		/// </summary>
		public Dictionary<string, List<string>> GroupInfo = new Dictionary<string, List<string>>( );

		/// <summary>
		/// One helper is shared by both init steps: setPortHelper receives the screen list first
		/// and then the matrix list, and Init clears it before either.
		/// </summary>
		PortHelperManager phm = new PortHelperManager( );

		/// <summary>
		/// 根据json串内容更新内部信息
		/// </summary>
		/// <param name="protocol"></param>
		public SystemInfo( string protocol)
		{
			// Construction does a full Init, so the database is read and the matrix instances are
			// started before the object is returned.
			Init(protocol);
		}

		private void clearAll()
		{
			this.COMs.Clear();
			MatrixCOMs.Clear();
		}

		/// <summary>
		/// 重置所有矩阵串口实例信息
		/// </summary>
		public void Init(string protocol)
		{
			// The helper is cleared first so the screen and matrix lists registered below replace
			// any earlier ones.
			phm.clear( );
			
			initScreenCOMs(protocol);

			initMatrixCOMs();
		}

		/// <summary>
		/// 初始化屏幕串口实例信息
		/// </summary>
        public void initScreenCOMs(string protocol)
        {
  
            // Existing screen ports are closed before the list is cleared, so a repeated Init does
            // not leave the old instances open.
            COMsClose();
            COMs.Clear();

            GroupInfo.Clear();
            WallGroup = DBHelper.dbWallConfig.GetGroupList();
            List<string> list = new List<string>();
            foreach (var g in JsonHelper.getVals(WallGroup))
            {
                list = new List<string>();
                // A GroupId such as "A@ B@@C" becomes ["A", "B", "C"]: empty pieces are dropped
                // and each piece is trimmed.
                string[] splits = ((string)g["GroupId"]).Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string graw in splits)
                {
                    list.Add(graw.Trim());
                }
                // Add throws if two groups share a WallName, and nothing here catches that, so the
                // exception reaches the caller of Init or the constructor.
                GroupInfo.Add(g["WallName"], list);
            }

            ScreenComs = DBHelper.dbWallConfig.GetWallList();
            foreach (var m in JsonHelper.getVals(ScreenComs))
            {
                // Unlike the older variant below, every wall row becomes an instance, whether or
                // not it belongs to a controlled group.
                COMs.Add(new COM.ScreenCOM(m, 251, 174, protocol));
                Console.WriteLine("new ScreenCOM Name:{2} Port:{0} Rate:{1} X:{3} Y:{4}", m["Port"], m["Hz"], m["WallName"], m["X"], m["Y"]);   
            }

            // The screen list is registered only after all rows are added, so the helper sees the
            // complete list.
            phm.setPortHelper(COMs);
        }      

        /// <summary>
        /// 初始化屏幕串口实例信息,并根据限制条件过滤串口
        /// </summary>
        public void initScreenCOMs_old()
        {
            COMsClose();
            COMs.Clear();

            WallGroup = DBHelper.dbWallConfig.GetGroupList();
            List<string> list = new List<string>( );
            foreach (var g in JsonHelper.getVals(WallGroup))
            {
                // Only groups flagged Controled contribute names, and all of their names go into
                // one flat list that filters the walls below.
                if (g["Controled"])
                {
                    string[] splits = ((string)g["GroupId"]).Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string graw in splits)
                    {
                        list.Add(graw.Trim( ));
                    }
                }
            }

            ScreenComs = DBHelper.dbWallConfig.GetWallList();
            foreach (var m in JsonHelper.getVals(ScreenComs))
            {
                if (list.Contains(m["WallName"]))
                    COMs.Add(new COM.ScreenCOM(m, 245, 174));
            }
        }


		/// <summary>
		/// 初始化矩阵串口实例信息,并打开串口,并根据限制条件过滤串口
		/// </summary>
		public bool initMatrixCOMs()
		{
            try
            {
                MatrixCOMs.Clear();
                foreach (var name in JsonHelper.getVals(DBHelper.dbMatrix.GetAllNameList()))
                {
                    // Only matrices flagged Controled get an instance, and each one's definition
                    // path is built from its Factory value, e.g. Factory "X" gives
                    // "matrix\X.matrix".
                    if (name["Controled"])
                        this.MatrixCOMs.Add(new VWC.COM.MatrixCOM(name
                            , 0
                            , 0
                            , "matrix\\" + name["Factory"] + ".matrix"));
                        
                }

                // Registration and starting sit inside the try, so a failure in a constructor, in
                // setPortHelper or in Run returns false with msg set.
                phm.setPortHelper(MatrixCOMs);
                MatrixCOmsRun();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;            
            }
			return true;
		}

		#region any com operator

		/// <summary>
		/// 打开所有应用程序正在使用的串口
		/// </summary>
		public void COMsOpen()
		{
			foreach (COM.ScreenCOM com in COMs)
			{
				com.Open();
			}
		}
		/// <summary>
		/// 关闭所有应用程序正在使用的串口
		/// </summary>
		public void COMsClose()
		{
			foreach (COM.ScreenCOM com in this.COMs)
			{
				com.Close();
			}
		}
		private bool isOK(string screenID)
		{
			// A null or empty screenID means every instance is targeted, so it always passes;
			// otherwise it must match some ScreenID.
			if (string.IsNullOrEmpty(screenID))
			{
				return true;
			}
			foreach (COM.ScreenCOM c in COMs)
			{
				if (screenID.Equals(c.ScreenID))
					return true;
			}
			return false;
		}
		/// <summary>
		/// 向所有已使用串口发送命令 cmd 为命令标识
		/// </summary>
		public bool COMsSend(string cmd,string wgn, string wn,string sn,int selectType,bool wait=false)
		{
			try
			{
				COM.ScreenCOM com;
				// Each selectType chooses a target set. 0 is one screen cell, 100 is several
				// cells, 200 is a cell range, 1 is a whole wall, 2 is one wall group, and 99 is
				// every group. Any other value sends nothing and returns true.
				switch (selectType)
				{
					case 0:
						Console.WriteLine("屏幕");
						com = findSCOM(wn);
						if (com != null)
						{
							// sn "10-3" gives the address "A3": each decimal part is converted to
							// hex without padding and the two parts are joined. Input without a
							// "-" throws here and is caught below as false.
							string[] positions = sn.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
							positions[0] = int.Parse(positions[0]).ToString("X");
							positions[1] = int.Parse(positions[1]).ToString("X");
							if (!com.Send(cmd, positions[0] + positions[1]))
							{
								msg = com.msg;
								return false;
							}
						}               
						break;
					case 100:
						Console.WriteLine("多屏幕");
						com = findSCOM(wn);
						if (com != null)
						{
							// sn "1-2;3-4" sends two commands, to addresses "12" and "34", pausing
							// 50 ms before each one.
							string[] splits = sn.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
							foreach (string graw in splits)
							{
								string[] positions = graw.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
								positions[0] = int.Parse(positions[0]).ToString("X");
								positions[1] = int.Parse(positions[1]).ToString("X");
								Thread.Sleep(50);
								if (!com.Send(cmd, positions[0] + positions[1]))
								{
									msg = com.msg;
									return false;
								}
							}
						}               
						break;
					case 200:
						Console.WriteLine("指定连续的多屏幕");
						com = findSCOM(wn);
						if (com != null)
						{
							string[] split2 = sn.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
							// sn "1-1;2-3" sends a single command with start address "11" and end
							// address "23". If sn has only one segment, nothing is sent and the
							// method still returns true.
							if (split2.Length > 1)
							{
								string[] raws1 = split2[0].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
								string[] raws2 = split2[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
								raws1[0] = int.Parse(raws1[0]).ToString("X");
								raws1[1] = int.Parse(raws1[1]).ToString("X");
								raws2[0] = int.Parse(raws2[0]).ToString("X");
								raws2[1] = int.Parse(raws2[1]).ToString("X");
								Thread.Sleep(50);
								if (!com.Send(cmd, raws1[0] + raws1[1],raws2[0] + raws2[1]))
								{
									msg = com.msg;
									return false;
								}
							}
						}
						break;
					case 1:
						Console.WriteLine("幕墙");
						com = findSCOM(wn);
						if (com != null)
						{
							if (!com.Send(cmd,null))
							{
								msg = com.msg;
								return false;
							}
							if (wait)
							{
                                DateTime startTime = DateTime.Now;
								// After a successful send this loop spins without sleeping until
								// the instance reports received data. If more than 500 ms pass, it
								// returns false with msg "timeout".
								while (!com.haveDataRecieved)
								{
                                    TimeSpan ts = DateTime.Now - startTime ;
                                    if (ts.TotalMilliseconds > 500)
                                    {
                                        msg =  "timeout";
                                        return false;
                                    }
								}
							}
						}
						break;
					case 2:
						Console.WriteLine("墙组");
						// An unknown group name sends nothing and returns true, and group members
						// without a matching instance are skipped silently.
						if (GroupInfo.Keys.Contains(wgn))
						{
							foreach (string gn in GroupInfo[wgn])
							{
								com = findSCOM(gn);
                                if (com != null && !com.Send(cmd, null))
                                {
                                    msg = com.msg;
                                    return false;
                                }
							}
						}
						break;
					case 99:
						Console.WriteLine("All墙组");
						foreach (string kgn in GroupInfo.Keys)
						{
							foreach (string vgn in GroupInfo[kgn])
							{
								com = findSCOM(vgn);
                                // This is the only branch that passes the third Send argument as
                                // true.
                                if (com != null && !com.Send(cmd, null,true))
                                {
                                    msg = com.msg;
                                    return false;
                                }
							}
						}
						break;
				}

			}
            catch (Exception ex)
			{
                msg = ex.Message;
                return false;
			}
            return true;
		}
		private int getFrmHex(string val)
		{
			return int.Parse(val, System.Globalization.NumberStyles.HexNumber);
		}
		public bool COMsSendBytes(string cmd,string wgn, string wn,int selectType,bool wait=false)
		{
			try
			{
				// Each pair of hex characters becomes one byte, so "A1FF" gives 0xA1, 0xFF. With
				// an odd length the last character is ignored, and any non-hex pair throws and is
				// caught as false.
				byte[] bs = new byte[cmd.Length / 2];
				for (int i = 0; i < cmd.Length / 2; i++)
				{
					bs[i] = (byte)getFrmHex(cmd.Substring(i * 2, 2));
				}
				// Only wall (1), group (2) and all-groups (99) targets exist here. Other
				// selectType values send nothing and return true.
				switch (selectType)
				{
					case 1:
						Console.WriteLine("幕墙");
						COM.ScreenCOM com = findSCOM(wn);
						if (com != null)
						{
							if (!com.SendBytes(bs))
							{
								msg = com.msg;
								return false;
							}
							if (wait)
							{
                                DateTime startTime = DateTime.Now;
								while (!com.haveDataRecieved)
								{
                                    TimeSpan ts = DateTime.Now - startTime ;
                                    if (ts.TotalMilliseconds > 500)
                                    {
                                        msg =  "timeout";
                                        return false;
                                    }
								}
							}
						}
						break;
					case 2:
						Console.WriteLine("墙组");
						if (GroupInfo.Keys.Contains(wgn))
						{
							foreach (string gn in GroupInfo[wgn])
							{
								com = findSCOM(gn);
								if (com != null && !com.SendBytes(bs))
								{
									msg = com.msg;
									return false;
								}
							}
						}
						break;
					case 99:
						Console.WriteLine("All墙组");
						foreach (string kgn in GroupInfo.Keys)
						{
							foreach (string vgn in GroupInfo[kgn])
							{
								com = findSCOM(vgn);
								if (com != null && !com.SendBytes(bs))
								{
									msg = com.msg;
									return false;
								}
							}
						}
						break;
				}

			}
            catch (Exception ex)
			{
                msg = ex.Message;
                return false;
			}
            return true;
		}
        /// <summary>
        /// 依据屏幕命名用于定位打开的屏幕实例
        /// </summary>
		public COM.ScreenCOM findSCOM(string name)
		{
			// Returns the first instance whose ScreenID equals the name, or null if there is none.
			// Callers treat null as nothing to send.
			foreach (COM.ScreenCOM com in COMs)
			{
				if (name.Equals(com.ScreenID))
					return com;
			}
			return null;
		}
		/// <summary>
		/// 向已使用串口发送命令，cmd为命令标识，pars为附加参数 ，可选择发送的串口，如果串口未使用，将忽略命令
		/// </summary>
		public bool COMsSend(string cmd, string firstAdress,string screenID = null)
		{
			try
			{
				// This check makes an unknown screenID fail before anything is sent, instead of
				// the loop silently matching nothing.
				if (!isOK(screenID))
				{
					msg = "<%=不能向未使用的串口发送命令>";
					return false;
				}
				// The first send that fails ends the loop with false and its message.
				foreach (COM.ScreenCOM com in COMs)
				{
					// With a screenID, only matching instances are sent to; without one, every
					// instance receives the same command and first address.
					if (!string.IsNullOrEmpty(screenID))
					{
						if (screenID.Equals(com.ScreenID) && !com.Send(cmd,firstAdress))
						{
							msg = com.msg;
							return false;
						}
					} else if (!com.Send(cmd, firstAdress))
					{
						msg = com.msg;
						return false;
					}
				}
			}
            catch (Exception ex)
			{
                msg = ex.Message;
                return false;
			}
            return true;
		}
		#endregion

        public void MatrixCOmsRun()
        {
            // Each matrix closes all of its channels before Run is called, so it starts from a
            // known state.
            foreach (COM.MatrixCOM m in MatrixCOMs)
            {
                m.CloseAllChannel();
                m.Run();
            }
        }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder( );
			List<string> li = new List<string>( );
			foreach (var m in this.MatrixCOMs)
			{
				li.Add(m.ToString( ));
			}
			sb.Append(getLi(li.ToArray( ), "<%=正在使用的矩阵>:"));
			li.Clear( );
			foreach (var s in this.COMs)
			{
				li.Add(s.ToString( ));
			}
			sb.Append(getLi(li.ToArray( ), "<%=正在使用的拼接屏>:"));
			// Newlines are stripped because getLi uses AppendLine after each value; this also
			// removes any newlines inside the instances' own ToString text.
			sb.Replace(Environment.NewLine, "");
			return sb.ToString( );
		}
		private string getLi(string[] vals, string title)
		{
			StringBuilder sb = new StringBuilder( );
			sb.Append("<h4>");
			sb.Append(title);
			sb.Append("</h4>");
			sb.Append("<ul>");
			foreach (string v in vals)
			{
				sb.Append("<li>");
				sb.AppendLine(v);
				sb.Append("</li>");
			}
			// An empty list still produces one placeholder item, so each section always has at
			// least one li.
			if (vals.Length < 1)
			{
				sb.Append("<li>");
				sb.Append("<%=未使用>");
				sb.Append("</li>");
			}
			sb.Append("</ul>");
			return sb.ToString( );
		}
	}
}
