// Stand-in for the product's framework (Welririx), the host that loads the applets and can't be
// had here: the applet base, its page's record and the calls made by method name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Diagnostics;

namespace Welririx.UI.Web
{
    /// <summary>
    /// The client's side of an applet: what the applets sent to it, in order; what the client
    /// posted for each control; and the controls that the applets registered.
    /// </summary>
    public class ClientPage
    {
        public readonly List<string> Sent = new List<string>();
        public readonly Dictionary<string, object> Posted = new Dictionary<string, object>();
        public readonly Dictionary<string, object> Controls = new Dictionary<string, object>();

        public Result AddCommand(object command)
        {
            Sent.Add(command.ToString());
            return Result.Success;
        }
    }

    public abstract class VisualApplet
    {
        private readonly Dictionary<string, VisualDelegate> children = new Dictionary<string, VisualDelegate>();

        protected VisualApplet()
        {
            Page = new ClientPage();
        }

        /// <summary>
        /// Shared with the child applets.
        /// </summary>
        public ClientPage Page { get; private set; }

        public User CurrentUser { get; set; }

        /// <summary>
        /// The page that InitView set for the host to open.
        /// </summary>
        public string ViewPage { get; private set; }

        /// <summary>
        /// The applets' pages lie in the web application's own folder.
        /// </summary>
        protected string PagePath
        {
            get { return "~"; }
        }

        protected virtual string PageUrl
        {
            get { return null; }
        }

        public virtual Result InitView()
        {
            return Result.Success;
        }

        protected virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected Result SetViewPage(string url)
        {
            ViewPage = url;
            return Result.Success;
        }

        /// <summary>
        /// Makes the applet of that class name, on this applet's page and user, and starts its view.
        /// </summary>
        protected Result AddChildApplet(string className, object container, object context, object arguments)
        {
            VisualApplet child = ServerApplication.NewComponent(className, CurrentUser) as VisualApplet;
            if (child == null)
            {
                return Failure.Because("There is no applet " + className);
            }
            child.Page = Page;
            child.CurrentUser = CurrentUser;
            children[className] = new VisualDelegate(child);
            return child.InitView();
        }

        protected VisualDelegate FindChild(string className)
        {
            VisualDelegate child;
            children.TryGetValue(className, out child);
            return child;
        }

        protected Result CallChildApplet(VisualDelegate child, string method)
        {
            return child.Call(method);
        }

        protected Result CallChildApplet(VisualDelegate child, string method, object[] arguments)
        {
            return child.Call(method, arguments);
        }

        /// <summary>
        /// Sets text to the applet's local string of that name, where its .resx has one.
        /// </summary>
        protected Result LoadLocalString(ref string text, string name, string[] arguments)
        {
            text = LoadLocalString(name, arguments) ?? text;
            return Result.Success;
        }

        /// <summary>
        /// The applet's local string of that name, from its own .resx; null where there is none.
        /// </summary>
        protected string LoadLocalString(string name, string[] arguments)
        {
            string text = new ResourceManager(GetType().FullName, GetType().Assembly).GetString(name);
            return text == null ? null : String.Format(text, arguments);
        }

        /// <summary>
        /// What the client posted for the control; null where it posted nothing.
        /// </summary>
        protected object GetControlValue(string controlId)
        {
            object value;
            Page.Posted.TryGetValue(controlId, out value);
            return value;
        }

        protected object FindControl(string controlId)
        {
            object control;
            Page.Controls.TryGetValue(controlId, out control);
            return control;
        }

        protected Result SwapView(string containerId, string view)
        {
            Page.Sent.Add("SwapView " + containerId + " " + view);
            return Result.Success;
        }

        protected Result OpenMessageBox(string message)
        {
            Page.Sent.Add("MessageBox " + message);
            return Result.Success;
        }

        protected T NewComponent<T>() where T : class
        {
            return ServerApplication.NewComponent<T>();
        }
    }

    /// <summary>
    /// An applet as the host and its parent see it: its methods are called by name, as the
    /// client's actions name them.
    /// </summary>
    public class VisualDelegate
    {
        private readonly VisualApplet applet;

        public VisualDelegate(VisualApplet applet)
        {
            this.applet = applet;
        }

        public Result Call(string method, params object[] arguments)
        {
            MethodInfo found = applet.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.GetTypeArray(arguments), null);
            if (found == null)
            {
                return Failure.Because(applet.GetType().Name + " has no method " + method);
            }
            return (Result)found.Invoke(applet, arguments);
        }
    }
}
