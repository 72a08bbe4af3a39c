// Stand-ins for the services of the echo sounder program, the host that loads the views and is
// not rebuilt here. Each keeps what it is given and records what the views send it in a shared
// log, so that the example program and the tests can show it.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.BaseView;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.EK60;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RegionManagement;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.ScreenManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.SurveyManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.EchoSounderViews.HostStandIns
{
    /// <summary>Hands out the services it was given, by the type they were added under.</summary>
    public class ComponentIntegrator : IComponentIntegrator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Add(Type serviceType, object service)
        {
            services[serviceType] = service;
        }

        public object GetService(Type serviceType)
        {
            object service;
            return services.TryGetValue(serviceType, out service) ? service : null;
        }
    }

    /// <summary>
    /// The host's one parameter store: the view and data-layer providers and the parameter
    /// server, whose subscribers are told of each change.
    /// </summary>
    public class ParameterStore : IParameterProviderDN, IParameterServer
    {
        public readonly SortedDictionary<string, object> Values = new SortedDictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, ParameterChangedHandler> subscribers = new Dictionary<string, ParameterChangedHandler>();

        public void GetParameter_r(string name, ref object value, ref int status)
        {
            status = Values.TryGetValue(name, out value) ? 0 : -1;
        }

        public void SetParameter_r(string name, object value, ref int status)
        {
            SetValue(name, value);
            status = 0;
        }

        public object GetValue(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, object value)
        {
            Values[name] = value;
            Notify(name, null, value);
        }

        /// <summary>Tells the subscribers of a name that one of its attributes changed.</summary>
        public void SetAttribute(string name, string attribute, object value)
        {
            Notify(name, attribute, value);
        }

        public void Subscribe(string name, ParameterChangedHandler handler)
        {
            ParameterChangedHandler current;
            subscribers.TryGetValue(name, out current);
            subscribers[name] = current + handler;
        }

        public void Unsubscribe(string name, ParameterChangedHandler handler)
        {
            ParameterChangedHandler current;
            if (subscribers.TryGetValue(name, out current))
                subscribers[name] = current - handler;
        }

        public int SubscriberCount
        {
            get
            {
                int count = 0;
                foreach (ParameterChangedHandler h in subscribers.Values)
                    count += h == null ? 0 : h.GetInvocationList().Length;
                return count;
            }
        }

        private void Notify(string name, string attribute, object value)
        {
            ParameterChangedHandler handler;
            if (subscribers.TryGetValue(name, out handler) && handler != null)
                handler(name, attribute, value);
        }
    }

    public class BaseView : IBaseView
    {
        private readonly List<string> log;

        public BaseView(List<string> log)
        {
            this.log = log;
        }

        public void SendMessage(int msg, int wParam, int lParam)
        {
            log.Add(string.Format("SendMessage {0} {1} {2}", msg, wParam, lParam));
        }
    }

    /// <summary>A channel window whose overlays are what it was given.</summary>
    public class ChannelWindowInfo : IChannelWindowInfo
    {
        private readonly object overlays;

        public ChannelWindowInfo(object overlays)
        {
            this.overlays = overlays;
        }

        public void GetOverlays(int type, ref object overlays)
        {
            overlays = this.overlays;
        }
    }

    public class HelpManager : IHelpMgr
    {
        private readonly List<string> log;

        public HelpManager(List<string> log)
        {
            this.log = log;
        }

        public void ShowHelp(object owner, string topic)
        {
            log.Add("ShowHelp " + topic);
        }
    }

    /// <summary>A region manager with one selected region, its parameters kept in the store.</summary>
    public class RegionManager : IRegionManager, IParameterProvider
    {
        private readonly ParameterStore store;
        private readonly object selectedRegion;

        public RegionManager(ParameterStore store, object selectedRegion)
        {
            this.store = store;
            this.selectedRegion = selectedRegion;
        }

        public void GetSelectedRegion(ref object region)
        {
            region = selectedRegion;
        }

        public object GetParameter(string name)
        {
            return store.GetValue(name);
        }

        public void SetParameter(string name, object value)
        {
            store.SetValue(name, value);
        }
    }

    /// <summary>An integration region: its total sA, extension, stored split and flags.</summary>
    public class Region : IIntegrationRegion
    {
        public double TotalSa;
        public float[,] Assignment = new float[2, 0];
        public int InterpretationFlags;
        public DateTime Start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public DateTime Stop = new DateTime(2026, 1, 1, 1, 0, 0, DateTimeKind.Utc);
        public uint FirstPing = 1;
        public uint LastPing = 100;
        public double StartNmi;
        public double StopNmi = 1;
        public readonly List<uint> ExtensionAxes = new List<uint>();

        public Region(double totalSa)
        {
            TotalSa = totalSa;
        }

        public RegionType RegionType
        {
            get { return RegionType.Closed; }
        }

        public void GetSaValue(ref double sa, int first, int last, uint type)
        {
            if (type == (uint)RegionChannelDataType.RVAL_SA_VALUE)
                sa = TotalSa;
        }

        public void GetExtension(uint axis, ref object start, ref object stop, ref double startValue, ref double stopValue)
        {
            ExtensionAxes.Add(axis);
            switch (axis)
            {
                case 0:
                    start = Start.ToFileTimeUtc() / 10000;
                    stop = Stop.ToFileTimeUtc() / 10000;
                    break;
                case 1:
                case 2:
                    start = FirstPing;
                    stop = LastPing;
                    break;
                case 3:
                    start = StartNmi;
                    stop = StopNmi;
                    break;
            }
        }

        /// <summary>Saving a split sets bit 0 of the interpretation flags.</summary>
        public object SpeciesAssignment
        {
            get { return Assignment; }
            set
            {
                Assignment = (float[,])value;
                InterpretationFlags |= 1;
            }
        }

        public object GetChannelData(uint type, object channel)
        {
            if (type != (uint)RegionChannelDataType.RVAL_INTERP_FLAGS)
                throw new ArgumentException("No channel data of type " + type);
            return InterpretationFlags;
        }
    }

    public class Species : ISpecies
    {
        public Species(int code, string commonName, int purpose)
        {
            SpeciesCode = code;
            CommonName = commonName;
            Purpose = purpose;
        }

        public int SpeciesCode { get; private set; }
        public string CommonName { get; private set; }
        public int Purpose { get; private set; }
    }

    /// <summary>
    /// The survey: its species and stored sort order, in a database that tells its observers
    /// when the species change.
    /// </summary>
    public class Survey : ISurveyManager, ISurveyDatabaseManager, ISurveyDatabase
    {
        private ISpecies[] species = new ISpecies[0];
        public readonly List<ISurveyDatabaseChangeObserver> Observers = new List<ISurveyDatabaseChangeObserver>();

        public ISpecies[] Species
        {
            get { return species; }
            set
            {
                species = value;
                foreach (ISurveyDatabaseChangeObserver observer in Observers.ToArray())
                    observer.NotifyDatabaseChanged(0);
            }
        }

        public string SpeciesSortOrder { get; set; }

        public void AddDatabaseChangeObserver(ISurveyDatabaseChangeObserver observer, int whenToNotify)
        {
            Observers.Add(observer);
        }

        public void RemoveDatabaseChangeObserver(ISurveyDatabaseChangeObserver observer)
        {
            Observers.Remove(observer);
        }
    }

    public class RemoteApplication : IRemoteApplication
    {
        public RemoteApplication(string uniqueName)
        {
            UniqueName = uniqueName;
        }

        public string UniqueName { get; private set; }
    }

    public class DataSourceManager : IDataSourceManager
    {
        public DataSourceManager(object activeDataSource)
        {
            ActiveDataSource = activeDataSource;
        }

        public object ActiveDataSource { get; private set; }
    }

    public class StatusMessageSink : IStatusMessageSink3
    {
        private readonly List<string> log;

        public StatusMessageSink(List<string> log)
        {
            this.log = log;
        }

        public void LogMessage(string message)
        {
            log.Add("LogMessage " + message);
        }
    }

    public class FormOwner : IFormOwner2
    {
        private readonly List<string> log;

        public FormOwner(List<string> log)
        {
            this.log = log;
        }

        public void NotifyFormClosed(object form)
        {
            log.Add("NotifyFormClosed");
        }
    }

    /// <summary>A structured parameter storage, as the host hands it to a view's state calls.</summary>
    public class StructuredParameterStorage : IStructuredParameterStorage2
    {
        public readonly SortedDictionary<string, int> Values = new SortedDictionary<string, int>(StringComparer.Ordinal);

        public void SetLongValue(string name, int value)
        {
            Values[name] = value;
        }

        public bool GetLongValue(string name, out int value)
        {
            return Values.TryGetValue(name, out value);
        }
    }
}
