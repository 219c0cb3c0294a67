// The stand-in for Visual Studio: not the host, only the members of its automation model (DTE)
// that the DSWatch add-in calls, each served by a plain class through a RealProxy.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace VSHost
{
    /// <summary>Forwards each call on an interface to the method of the same name on a plain
    /// object, or for "get_X" to its field X.</summary>
    public class Stub : RealProxy
    {
        private readonly object target;

        private Stub(Type type, object target) : base(type)
        {
            this.target = target;
        }

        public static T Of<T>(object target)
        {
            return (T)new Stub(typeof(T), target).GetTransparentProxy();
        }

        public static object Target(object proxy)
        {
            return ((Stub)RemotingServices.GetRealProxy(proxy)).target;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                MethodInfo method = target.GetType().GetMethod(call.MethodName);
                string member = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : null;
                object result;
                if (method != null)
                    result = method.Invoke(target, call.Args);
                else if (member != null && target.GetType().GetField(member) != null)
                    result = target.GetType().GetField(member).GetValue(target);
                else
                    throw new NotImplementedException(call.MethodName + " is not played by the stand-in host");
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is TargetInvocationException ? e.InnerException : e, call);
            }
        }
    }

    /// <summary>A command registered by an add-in.</summary>
    public class NamedCommand
    {
        public string Name;
        public string ButtonText;

        public object AddControl(object owner, int position)
        {
            ((Bar)Stub.Target(owner)).Controls.Insert(position - 1, Name);
            return null;
        }
    }

    /// <summary>A command bar, with the names of the commands on its controls in order.</summary>
    public class Bar
    {
        public readonly List<string> Controls = new List<string>();
    }

    public class AddInInstance
    {
        public string ProgID;
    }

    public class Evaluated
    {
        public string Value;
    }

    /// <summary>Plays the DTE with its commands, command bars, debugger and active document.</summary>
    public class Host
    {
        public readonly Dictionary<string, object> Locals = new Dictionary<string, object>();
        public readonly List<NamedCommand> Commands = new List<NamedCommand>();
        public readonly Dictionary<string, Bar> Bars = new Dictionary<string, Bar> { { "Code Window", new Bar() } };
        public dbgDebugMode CurrentMode = dbgDebugMode.dbgDesignMode;
        public string FullName;
        public string Text;

        public Host(string document, string selection)
        {
            FullName = document;
            Text = selection;
        }

        /// <summary>Connects the add-in as the host does, with the ProgID of its class.</summary>
        public void Load(IDTExtensibility2 addIn)
        {
            AddInInstance instance = new AddInInstance();
            instance.ProgID = ((ProgIdAttribute)Attribute.GetCustomAttribute(addIn.GetType(), typeof(ProgIdAttribute))).Value;
            Array custom = new object[0];
            addIn.OnConnection(Stub.Of<_DTE>(this), ext_ConnectMode.ext_cm_Startup, Stub.Of<AddIn>(instance), ref custom);
        }

        public vsCommandStatus QueryStatus(IDTCommandTarget target, string commandName)
        {
            vsCommandStatus status = 0;
            object commandText = null;
            target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
            return status;
        }

        public void Exec(IDTCommandTarget target, string commandName)
        {
            object varIn = null, varOut = null;
            bool handled = false;
            target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }

        // _DTE
        public Commands get_Commands() { return Stub.Of<Commands>(this); }
        public object get_CommandBars() { return Stub.Of<_CommandBars>(this); }
        public Debugger get_Debugger() { return Stub.Of<Debugger>(this); }
        public Document get_ActiveDocument() { return Stub.Of<Document>(this); }

        // Commands: a full name that is registered already fails, as in the host.
        public Command AddNamedCommand(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextGUIDs, int disabledFlags)
        {
            NamedCommand command = new NamedCommand();
            command.Name = addIn.ProgID + "." + name;
            command.ButtonText = buttonText;
            if (Commands.Exists(c => c.Name == command.Name))
                throw new ArgumentException("The command \"" + command.Name + "\" already exists");
            Commands.Add(command);
            return Stub.Of<Command>(command);
        }

        // _CommandBars
        public CommandBar get_Item(object name) { return Stub.Of<CommandBar>(Bars[(string)name]); }

        // Debugger
        public Expression GetExpression(string expression, bool useAutoExpandRules, int timeout)
        {
            Evaluated value = new Evaluated();
            value.Value = new Evaluator(Locals).Evaluate(expression);
            return Stub.Of<Expression>(value);
        }

        // Document, and its TextSelection
        public object get_Selection() { return Stub.Of<TextSelection>(this); }
    }
}
