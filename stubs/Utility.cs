// Stand-in for the utility part of the echo sounder program's shared library (not to be had
// here): the service locator, overlay enumeration, window and storage helpers, logging and the
// common form base of the views, written from what the views call.
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public class ServiceLocator
    {
        private readonly IComponentIntegrator integrator;

        public ServiceLocator(object integrator)
        {
            this.integrator = integrator as IComponentIntegrator;
        }

        /// <summary>Null when there is no integrator or it lacks the service.</summary>
        public object LocateService(Type serviceType)
        {
            return integrator == null ? null : integrator.GetService(serviceType);
        }
    }

    /// <summary>Enumerates the overlays that a channel window hands out.</summary>
    public class ComEnumUnknown : IEnumerable
    {
        private readonly IEnumerable overlays;

        public ComEnumUnknown(object overlays)
        {
            this.overlays = overlays as IEnumerable;
        }

        /// <summary>True when a collection of overlays was given.</summary>
        public bool IsOK()
        {
            return overlays != null;
        }

        public IEnumerator GetEnumerator()
        {
            return (overlays ?? new object[0]).GetEnumerator();
        }
    }

    public static class Win32Util
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool GetWindowRectNative(IntPtr hWnd, out RECT rect);

        public static Rectangle GetWindowRect(IntPtr hWnd)
        {
            RECT r;
            GetWindowRectNative(hWnd, out r);
            return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
        }
    }

    /// <summary>Reads a structured parameter storage, with a default for what it lacks.</summary>
    public class ParamStg
    {
        private readonly IStructuredParameterStorage2 storage;

        public ParamStg(object storage)
        {
            this.storage = storage as IStructuredParameterStorage2;
        }

        public int GetLongValue(string name, int defaultValue)
        {
            int value;
            return storage != null && storage.GetLongValue(name, out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// The common base of the views that the host shows as forms: the OK, Cancel, Apply and
    /// Help buttons, service acquisition on Initialize and release on closing.
    /// </summary>
    public abstract class BaseForm : Form, IFormControl
    {
        protected Button ButtonOk = new Button();
        protected Button ButtonCancel = new Button();
        protected Button ButtonApply = new Button();
        protected Button ButtonHelp = new Button();
        private ServiceLocator locator;

        public BaseForm()
        {
            Controls.AddRange(new Control[] { ButtonOk, ButtonCancel, ButtonApply, ButtonHelp });
            ButtonOk.Click += delegate { Close(); };
            ButtonCancel.Click += delegate { Close(); };
            ButtonHelp.Click += delegate
            {
                IHelpMgr help = locator == null ? null : locator.LocateService(typeof(IHelpMgr)) as IHelpMgr;
                if (help != null)
                    help.ShowHelp(this, Tag as string);
            };
            FormClosed += delegate { ReleaseServices(); };
        }

        public IParameterServer ParameterServer { get; set; }

        public void Initialize(object p)
        {
            object[] parameters = (object[])p;
            locator = new ServiceLocator(parameters[0]);
            AcquireServices(locator, parameters);
        }

        public uint Activate(int lModeless)
        {
            return DisplayForm();
        }

        protected abstract void AcquireServices(ServiceLocator loc, object[] parameters);

        protected abstract void ReleaseServices();

        protected abstract uint DisplayForm();
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    public static class MsgLog
    {
        private static IStatusMessageSink3 sink;

        public static void Initialize(object statusMessageSink)
        {
            sink = statusMessageSink as IStatusMessageSink3;
        }

        /// <summary>Hands the text to the connected sink, else writes it to standard error.</summary>
        public static void LogDebugMessage(string message)
        {
            if (sink != null)
                sink.LogMessage(message);
            else
                Console.Error.WriteLine(message);
        }
    }
}
