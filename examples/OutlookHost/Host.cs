// Outlook's part, and no more: opens the stand-in mailbox, loads PrinoRia through the VSTO lifecycle, logs on,
// delivers mail, runs the message loop, shuts the add-in down and quits (saving the mailbox).
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Serves as the add-in's host context: the add-in keeps this object from Initialize and
    /// resolves host objects through GetService. Main calls Start, Deliver, Run and Stop in that
    /// order.
    /// </summary>
    public class Host : IServiceProvider
    {
        public Outlook.Application Outlook { get; private set; }
        public PrinoRia.PrinoRiaAddIn AddIn { get; private set; }
        public IRibbonUI Ribbon { get; private set; }

        public void Start()
        {
            // Continuations the add-in posts to this context are queued as window messages on this
            // thread, so they run only when messages are pumped, as Run does. An existing WinForms
            // context is kept as it is.
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            // Outlook is created before Initialize because GetService hands out this property,
            // which is null until it is set here.
            Outlook = new Outlook.Application();
            AddIn = new PrinoRia.PrinoRiaAddIn();
            IEntryPoint entryPoint = AddIn;
            entryPoint.Initialize(this);
            entryPoint.InitializeDataBindings();
            entryPoint.FinishInitialization();
            // The ribbon is requested only after FinishInitialization has raised Startup. The
            // RibbonUI constructor reads the add-in's ribbon XML and invokes its onLoad method
            // with the new RibbonUI.
            Ribbon = new RibbonUI((IRibbonExtensibility)AddIn.RequestService(typeof(IRibbonExtensibility).GUID), "Microsoft.Outlook.Explorer");
            Outlook.GetNamespace("MAPI").Logon();
        }

        public object GetService(Type serviceType)
        {
            // Only Outlook.Application is served. Every other type, including the
            // ICachedDataProvider that the add-in's DataHost asks for, gets null.
            return serviceType == typeof(Outlook.Application) ? Outlook : null;
        }

        public void Deliver(string folder)
        {
            Outlook.MAPIFolder inbox = Outlook.GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
            // The full text of each .eml file goes into the default Inbox as one message, in the
            // order Directory.GetFiles returns the files.
            foreach (string file in Directory.GetFiles(folder, "*.eml"))
            {
                inbox.Deliver(File.ReadAllText(file));
            }
        }

        public void Run(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Each pass of this wall-clock loop handles queued messages, then sleeps 10 ms so the
            // wait does not spin. Run(2) therefore makes at most about 200 passes.
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Stop()
        {
            ((IEntryPoint)AddIn).OnShutdown();
            Outlook.Quit();
        }

        public static string Describe(Outlook.MAPIFolder folder)
        {
            // The output is depth-first: the folder's path, then each item's subject indented four
            // spaces, then every subfolder in the same form.
            StringBuilder text = new StringBuilder(folder.FolderPath + Environment.NewLine);
            foreach (Outlook.MailItem item in folder.Items)
            {
                text.Append("    " + item.Subject + Environment.NewLine);
            }
            foreach (Outlook.MAPIFolder subFolder in folder.Folders)
            {
                text.Append(Describe(subFolder));
            }
            return text.ToString();
        }

        // OutlookHost.exe SECONDS [FOLDER-OF-EML-FILES]; the mailbox file is named by OUTLOOK_MAILBOX.
        [STAThread]
        public static int Main(string[] args)
        {
            Host host = new Host();
            host.Start();
            if (args.Length > 1)
            {
                host.Deliver(args[1]);
            }
            host.Run(args.Length > 0 ? double.Parse(args[0]) : 10);
            host.Stop();
            foreach (Outlook.MAPIFolder root in host.Outlook.GetNamespace("MAPI").Folders)
            {
                Console.Write(Describe(root));
            }
            return 0;
        }
    }
}
