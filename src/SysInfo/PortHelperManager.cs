/*
 * Hands each port-bound object a PortHelper keyed by its port name, so objects naming the same
 * port share one instance. Instances are created on first request and kept until clear.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Threading;
using VWC.COM;
using COMTool;

namespace VWC.SysInfo
{
    public class PortHelperManager
    {
		private Dictionary<string, PortHelper> ports = new Dictionary<string, PortHelper>();

		public void clear()
		{
			ports.Clear();
		}
		/// <summary>
		/// Checks each object against both types, so one that matches both gets the same shared
		/// helper twice. Returns true in every case.
		/// </summary>
		public bool setPortHelper(IEnumerable<object> vals)
		{
			foreach (var obj in vals)
			{
				if (obj is ScreenCOMBase)
				{
					var siob = obj as ScreenCOMBase;
					siob.ph=this.getPortHelper(siob.portName);
					Console.WriteLine("ScreenCOMBase {0}", siob.portName);
				}
				if (obj is COMBase)
				{
					var siob = obj as COMBase;
					siob.ph = this.getPortHelper(siob.portName);
					Console.WriteLine("COMBase {0}", siob.portName);
				}
			}
			return true;
		}

		/// <summary>
		/// Looks up the helper for a port, creating and caching it if absent. Objects assigned
		/// before a clear keep their old instance.
		/// </summary>
		private PortHelper getPortHelper( string name)
		{
			PortHelper val;
			if (ports.Keys.Contains(name))
			{
				val = this.ports[name];
			}
			else
			{
				val = new PortHelper();
				this.ports.Add(name, val);
			}
			return val;
		}
    }

}
