using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.EchoSounderViews.HostStandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's stand-ins as the example program joins them, and a user's hands.</summary>
class TestHost
{
    public readonly List<string> Log = new List<string>();
    public readonly ParameterStore Store = new ParameterStore();
    public readonly ComponentIntegrator Integrator = new ComponentIntegrator();

    public TestHost(params object[] nameValues)
    {
        for (int i = 0; i < nameValues.Length; i += 2)
            Store.Values[(string)nameValues[i]] = nameValues[i + 1];
        Integrator.Add(typeof(IHelpMgr), new HelpManager(Log));
    }

    /// <summary>What the host hands a settings dialog; the channel window's overlays are given.</summary>
    public object[] DialogArgs(object overlays)
    {
        return new object[] { Integrator, Store, new BaseView(Log), Store, new ChannelWindowInfo(overlays) };
    }

    public static T Find<T>(Control root, string name) where T : Control
    {
        return (T)root.Controls.Find(name, true).Single();
    }

    public static void Click(Control root, string name)
    {
        Find<Button>(root, name).PerformClick();
    }

    /// <summary>Activates the dialog and, once it is shown, does what a user does; closes it if the user left it open.</summary>
    public static void Run(IFormControl dialog, Action<Form> user)
    {
        Form form = (Form)dialog;
        Exception error = null;
        bool shown = false;
        form.Shown += delegate
        {
            shown = true;
            try { user(form); }
            catch (Exception e) { error = e; }
            if (form.Visible) form.Close();
        };
        dialog.Activate(0);
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        Assert.True(shown, "the dialog was shown");
    }

    /// <summary>Whether Activate shows the dialog; it is closed at once.</summary>
    public static bool Shows(IFormControl dialog)
    {
        bool shown = false;
        ((Form)dialog).Shown += delegate { shown = true; ((Form)dialog).Close(); };
        dialog.Activate(0);
        return shown;
    }

    /// <summary>Runs the action while a timer answers every message box that it opens.</summary>
    public static void AnsweringMessageBoxes(Action action)
    {
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
                f.Close();
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
    }
}
