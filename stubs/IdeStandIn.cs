// Plain stand-in of Visual Studio, the add-in's host, which does not run here. One RealProxy answers
// the EnvDTE and CommandBars members that the add-in calls: getters give back what was set or a child
// stand-in of the member's type, setters keep the value, and the few methods below do their work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace JallaRel.Stubs {
	public class IdeStandIn : RealProxy, IRemotingTypeInfo {
		/// <summary>DTE.ExecuteCommand and ItemOperations.Navigate calls, in order.</summary>
		public readonly List<string> Log;
		public readonly DTE2 Dte;
		public readonly AddIn AddIn;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly List<object> controls = new List<object>();
		readonly Type type;

		IdeStandIn(Type type, List<string> log) : base(type) {
			Log = log;
			this.type = type;
		}

		/// <summary>
		/// The IDE with projectPath (or none, when null) as its active project, and an AddIn of progId.
		/// </summary>
		public IdeStandIn(string progId, string projectPath) : this(typeof(DTE2), new List<string>()) {
			Dte = (DTE2)GetTransparentProxy();
			AddIn = (AddIn)Child(typeof(AddIn), "ProgID", progId);
			values["ActiveSolutionProjects"] = projectPath == null ? new object[0] : new object[] {
				Child(typeof(Project), "Name", Path.GetFileNameWithoutExtension(projectPath),
					"FullName", Path.GetFullPath(projectPath)) };
		}

		public string TypeName { get; set; }

		public bool CanCastTo(Type type, object o) {
			return type.IsInterface;
		}

		object Child(Type type, params object[] members) {
			IdeStandIn child = new IdeStandIn(type, Log);
			for (int i = 0; i < members.Length; i += 2)
				child.values[(string)members[i]] = members[i + 1];
			return child.GetTransparentProxy();
		}

		static IdeStandIn Of(object proxy) {
			return (IdeStandIn)RemotingServices.GetRealProxy(proxy);
		}

		object Get(string member, Type type) {
			object value;
			if (!values.TryGetValue(member, out value) && type.IsInterface)
				values[member] = value = Child(type);
			return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
		}

		object Append(object control) {
			controls.Add(control);
			return control;
		}

		public override IMessage Invoke(IMessage msg) {
			IMethodCallMessage call = (IMethodCallMessage)msg;
			MethodInfo method = (MethodInfo)call.MethodBase;
			object[] args = call.Args;
			object result = null;
			if (call.MethodName == "get_Count")
				result = controls.Count;
			else if (call.MethodName == "get_Item")
				result = Get("Item " + args[0], method.ReturnType);
			else if (call.MethodName == "get_CommandBars")
				result = Get("CommandBars", typeof(CommandBars));
			else if (call.MethodName.StartsWith("get_"))
				result = Get(call.MethodName.Substring(4), method.ReturnType);
			else if (call.MethodName.StartsWith("set_"))
				values[call.MethodName.Substring(4)] = args[0];
			else if (call.MethodName == "AddNamedCommand2")
				result = Child(typeof(Command), "Name", ((AddIn)args[0]).ProgID + "." + args[1],
					"Caption", args[2], "TooltipText", args[3]);
			else if (call.MethodName == "AddControl")
				result = Of(((CommandBar)args[0]).Controls).Append(Child(typeof(CommandBarButton),
					"Caption", values["Caption"], "TooltipText", values["TooltipText"]));
			else if (call.MethodName == "Add")
				result = Append(Child(MsoControlType.msoControlPopup.Equals(args[0])
					? typeof(CommandBarPopup) : typeof(CommandBarButton)));
			else if (call.MethodName == "ExecuteCommand" || call.MethodName == "Navigate") {
				Log.Add(call.MethodName + " " + args[0] + " " + args[1]);
				Console.WriteLine(Log[Log.Count - 1]);
			}
			return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
		}

		/// <summary>
		/// The menu bar as text: a caption a line, indented under its popup, with a line of dashes
		/// before each control that begins a group.
		/// </summary>
		public string Menu() {
			StringBuilder text = new StringBuilder();
			Print(((CommandBars)Dte.CommandBars)["MenuBar"], "", text);
			return text.ToString();
		}

		static void Print(CommandBar bar, string indent, StringBuilder text) {
			foreach (object control in Of(bar.Controls).controls) {
				IdeStandIn item = Of(control);
				if (true.Equals(item.Get("BeginGroup", typeof(bool))))
					text.AppendLine(indent + "----");
				text.AppendLine(indent + item.values["Caption"]);
				if (item.type == typeof(CommandBarPopup))
					Print(((CommandBarPopup)control).CommandBar, indent + "  ", text);
			}
		}
	}
}
