/*
 * Runs the code definition manager from the command line and prints what it sends to the client.
 * The metadata file is opened first. The applet starts its view, and its view page is rendered
 * through an ASP.NET host. InitialLoad then runs, and each action in the arguments becomes a call
 * by method name through the VisualDelegate. Step prints the commands sent since the previous step
 * and every registered control, and collects success into the exit code.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Resources.Example
{
    /// <summary>
    /// The host's part: opens the metadata store, starts the manager for a user who has bought
    /// nothing, renders its view page through ASP.NET, then plays the user's actions and prints
    /// what the applet sent to the page after each step.
    /// Usage: CodeDefExample.exe DATA.xml [expand NODE | select NODE | search [Field=Value ...] | clear] ...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            MetaDataStore.Open(args[0]);
            CodeDefinitionManagementApplet applet = new CodeDefinitionManagementApplet { CurrentUser = new User() };
            VisualDelegate host = new VisualDelegate(applet);
            int printed = 0;

            bool ok = Step("open", applet.InitView(), applet, ref printed);
            string webFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // The host is made in a new application domain; Renderer derives from
            // MarshalByRefObject, so Render runs inside that domain and only the HTML string comes
            // back.
            Renderer renderer = (Renderer)ApplicationHost.CreateApplicationHost(typeof(Renderer), "/", webFolder);
            // ViewPage is expected to start with "~/"; stripping it gives a path relative to the
            // web root, for example "~/X.aspx" becomes "X.aspx".
            Console.WriteLine(renderer.Render(applet.ViewPage.Substring("~/".Length)));

            ok &= Step("load", host.Call("InitialLoad"), applet, ref printed);
            for (int i = 1; i < args.Length; i++)
            {
                string action = args[i];
                if (action == "expand" || action == "select")
                {
                    // The next argument is consumed as the node ID; "expand" maps to
                    // LoadChildNodes and "select" to DisplayNodeGrid.
                    applet.Page.Posted["trCodeDefManagementTree"] = new TreeSelectionState { ActionNodeId = args[++i] };
                    ok &= Step(action + " " + args[i], host.Call(action == "expand" ? "LoadChildNodes" : "DisplayNodeGrid"), applet, ref printed);
                }
                else if (action == "search")
                {
                    // Following arguments that contain '=' are posted as field values, so "search
                    // Code=A% clear" posts Code "A%" and stops at "clear"; Split with a limit of 2
                    // keeps any later '=' in the value.
                    for (; i + 1 < args.Length && args[i + 1].Contains("="); i++)
                    {
                        string[] field = args[i + 1].Split(new[] { '=' }, 2);
                        applet.Page.Posted[field[0]] = field[1];
                    }
                    ok &= Step("search", host.Call("PerformSearch"), applet, ref printed);
                }
                else if (action == "clear")
                {
                    ok &= Step("clear", host.Call("ClearForm"), applet, ref printed);
                }
                else
                {
                    Console.WriteLine("Unknown action " + action);
                    // Exits at once with 2, skipping the remaining actions; otherwise the exit
                    // code is 1 if any step failed and 0 if none did.
                    return 2;
                }
            }
            return ok ? 0 : 1;
        }

        private static bool Step(string name, Result result, VisualApplet applet, ref int printed)
        {
            Console.WriteLine("== " + name);
            // Because printed is shared across steps, only commands sent since the last step are
            // printed, while the controls are printed in full every time.
            for (; printed < applet.Page.Sent.Count; printed++)
            {
                Console.WriteLine(applet.Page.Sent[printed]);
            }
            foreach (object control in applet.Page.Controls.Values)
            {
                Console.WriteLine(control);
            }
            if (result.HasFailed)
            {
                Console.WriteLine("Failed: " + result.Message);
            }
            return result.IsSuccess;
        }
    }

    /// <summary>
    /// Runs in the web application's domain that ASP.NET makes, and renders one page there.
    /// </summary>
    public class Renderer : MarshalByRefObject
    {
        public string Render(string page)
        {
            StringWriter html = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", html));
            return html.ToString();
        }
    }
}
