// The host's part: builds the stand-in services from the command line, creates the named view,
// drives it the way the echo sounder program does and prints what came back when it closes.
//   Example VIEW [NAME=VALUE ...]
// NAME=VALUE goes to the parameter store (an int where it parses as one, a double where it has
// a decimal point, else text), except Species=CODE:NAME:PURPOSE,..., RegionSa=TOTAL,
// Assignment=CODE:PERCENT,..., SortOrder=CODE,ROW;... and DataSource=NAME.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.RegionManagement;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.SurveyManagement;
using Lornevia.EchoSounderViews.HostStandIns;
using Lornevia.EchoSounderViews.SounderViewForms;

static class Program
{
    /// <summary>
    /// Used for the decimal numbers parsed and printed here, so a point is the decimal separator
    /// whatever the machine's culture is.
    /// </summary>
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns 2 and writes to standard error when no view is named or the name matches no type.
    /// Otherwise it returns 0, and everything it reports is printed to standard output only after
    /// the view has finished.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example VIEW [NAME=VALUE ...]");
            return 2;
        }
        // The help manager, status sink, form owner and base view are all given this list and each
        // appends one line per call. The lines are printed in the order they arrived, once the
        // view ends.
        List<string> log = new List<string>();
        ParameterStore store = new ParameterStore();
        Survey survey = new Survey();
        // These stay null unless given on the command line, and the region manager and data source
        // manager then hand out null as the selected region and the active source.
        Region region = null;
        float[,] assignment = null;
        object dataSource = null;
        foreach (string arg in args.Skip(1))
        {
            // Each argument after the view name must contain '=', or IndexOf gives -1 and
            // Substring throws ArgumentOutOfRangeException. The split is at the first '=', so
            // Title=a=b gives the name Title and the value a=b.
            string name = arg.Substring(0, arg.IndexOf('='));
            string value = arg.Substring(arg.IndexOf('=') + 1);
            switch (name)
            {
                case "Species":
                    // Species=101:Herring:1,102:Sprat:2 gives code 101 named Herring with purpose
                    // 1, and code 102 named Sprat with purpose 2. Each entry needs three
                    // colon-separated parts, the first and third integers. Setting Species
                    // notifies the survey's observers, but none are registered yet at this point.
                    survey.Species = value.Split(',').Select(s => s.Split(':'))
                        .Select(p => (ISpecies)new Species(int.Parse(p[0]), p[1], int.Parse(p[2]))).ToArray();
                    break;
                case "RegionSa":
                    // A later RegionSa replaces the region. Because the split is attached only
                    // after the loop, an Assignment given earlier still ends up on the newest
                    // region.
                    region = new Region(double.Parse(value, Invariant));
                    break;
                case "Assignment":
                    string[][] pairs = value.Split(',').Select(s => s.Split(':')).ToArray();
                    // Row 0 holds codes and row 1 percentages, so Assignment=101:60,102:40 becomes
                    // {{101,102},{60,40}}.
                    assignment = new float[2, pairs.Length];
                    for (int i = 0; i < pairs.Length; i++)
                    {
                        assignment[0, i] = int.Parse(pairs[i][0]);
                        assignment[1, i] = float.Parse(pairs[i][1], Invariant);
                    }
                    break;
                case "SortOrder":
                    // The text is stored exactly as typed, without any check, and is what the
                    // views read back as the sort order.
                    survey.SpeciesSortOrder = value;
                    break;
                case "DataSource":
                    dataSource = new RemoteApplication(value);
                    break;
                default:
                    // Writes Values directly rather than through SetValue, so no subscriber is
                    // notified of these starting values.
                    store.Values[name] = ParseValue(value);
                    break;
            }
        }
        // Assignment given without RegionSa is parsed and then dropped. A region given without
        // Assignment keeps its empty float[2, 0].
        if (region != null && assignment != null)
            region.Assignment = assignment;

        // Views look their services up by interface type. The survey is registered under both
        // survey interfaces, and the region manager reads and writes the same store that is
        // registered as IParameterServer.
        ComponentIntegrator integrator = new ComponentIntegrator();
        integrator.Add(typeof(IHelpMgr), new HelpManager(log));
        integrator.Add(typeof(IParameterServer), store);
        integrator.Add(typeof(IRegionManager), new RegionManager(store, region));
        integrator.Add(typeof(ISurveyManager), survey);
        integrator.Add(typeof(ISurveyDatabaseManager), survey);
        integrator.Add(typeof(IDataSourceManager), new DataSourceManager(dataSource));
        integrator.Add(typeof(IStatusMessageSink3), new StatusMessageSink(log));

        // Assembly.GetType is case-sensitive here and returns null for an unknown name, so only a
        // type in EchogramForm's assembly and namespace, named exactly, is found. Activator then
        // needs a public parameterless constructor.
        Type viewType = typeof(EchogramForm).Assembly.GetType(typeof(EchogramForm).Namespace + "." + args[0]);
        if (viewType == null)
        {
            Console.Error.WriteLine("no view " + args[0]);
            return 2;
        }
        object view = Activator.CreateInstance(viewType);
        StructuredParameterStorage state = null;
        // Such a view must also be an IPersistState and a Control, or the casts below throw
        // InvalidCastException. It is driven in order: services first, then state is loaded from
        // an empty storage, then Start.
        if (view is IObjectRunControl)
        {
            IObjectRunControl run = (IObjectRunControl)view;
            IPersistState persist = (IPersistState)view;
            Control control = (Control)view;
            state = new StructuredParameterStorage();
            // The window takes the view's current size, and the view is added as a child without
            // docking.
            Form window = new Form { Text = args[0], ClientSize = control.Size };
            window.Controls.Add(control);
            run.AcquireServices(integrator);
            persist.LoadState(state, true, null);
            run.Start();
            // State is saved before Stop and ReleaseServices, while the view still holds its
            // services. The storage then holds what is printed as the State lines.
            window.FormClosing += delegate
            {
                persist.SaveState(state, true, null);
                run.Stop();
                run.ReleaseServices();
            };
            Application.Run(window);
        }
        else if (view is InterpretationForm)
        {
            InterpretationForm form = (InterpretationForm)view;
            // The integrator goes in the first slot, the second slot is left null, and the third
            // is the owner, which logs NotifyFormClosed. Application.Run then blocks until the
            // form closes.
            form.Initialize(new object[] { integrator, null, new FormOwner(log) });
            form.Activate(1);
            Application.Run(form);
        }
        else if (view is BiEchogramGridForm)
        {
            ((IFormControl)view).Initialize(new object[] { integrator });
            ((IFormControl)view).Activate(0);
        }
        else
        {
            ((IFormControl)view).Initialize(new object[] { integrator, store, new BaseView(log), store, new ChannelWindowInfo(store) });
            ((IFormControl)view).Activate(0);
        }

        // Prints the whole store in ordinal key order, including any values the view wrote,
        // followed by the log.
        foreach (KeyValuePair<string, object> p in store.Values)
            Console.WriteLine(p.Key + "=" + FormatValue(p.Value));
        foreach (string line in log)
            Console.WriteLine(line);
        if (region != null)
        {
            List<string> split = new List<string>();
            // Only nonzero shares are printed, with codes as whole numbers, so {{101,102},{60,0}}
            // prints Assignment=101:60. The array read here may be one the view stored through
            // SpeciesAssignment.
            for (int i = 0; i < region.Assignment.GetLength(1); i++)
                if (region.Assignment[1, i] != 0)
                    split.Add((int)region.Assignment[0, i] + ":" + region.Assignment[1, i].ToString(Invariant));
            Console.WriteLine("Assignment=" + string.Join(",", split));
        }
        // Printed whenever species were given, even if the sort order is still null, in which case
        // the line is just SortOrder=.
        if (survey.Species.Length > 0)
            Console.WriteLine("SortOrder=" + survey.SpeciesSortOrder);
        // Only the run-control views get a storage, so only they print State lines.
        if (state != null)
            foreach (KeyValuePair<string, int> p in state.Values)
                Console.WriteLine("State " + p.Key + "=" + p.Value);
        return 0;
    }

    /// <summary>
    /// An integer wins over a double: 5 becomes int 5, 5.0 becomes double 5.0, and 1e3 stays text
    /// because it has no point. With the invariant culture and integer style, 1,5 also stays text.
    /// </summary>
    static object ParseValue(string text)
    {
        int i;
        double d;
        if (int.TryParse(text, NumberStyles.Integer, Invariant, out i))
            return i;
        if (text.Contains(".") && double.TryParse(text, NumberStyles.Float, Invariant, out d))
            return d;
        return text;
    }

    /// <summary>
    /// Doubles use round-trip form, with .0 added when there is neither a point nor an exponent.
    /// Double 5 therefore prints 5.0, which ParseValue reads back as a double and not as int 5,
    /// while 1E+20 keeps its exponent.
    /// </summary>
    static string FormatValue(object value)
    {
        if (value is double)
        {
            string text = ((double)value).ToString("R", Invariant);
            return text.Contains(".") || text.Contains("E") ? text : text + ".0";
        }
        return Convert.ToString(value, Invariant);
    }
}
