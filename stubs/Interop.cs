// Stand-in for the echo sounder program's interfaces and definitions (the maker's shared
// library, which cannot be had here): only the members that the views call.
using System;

namespace Lornevia.CommonAndInterfaces.Interop.MmiManagement
{
    public interface IFormControl
    {
        void Initialize(object p);
        uint Activate(int lModeless);
    }

    public interface IFormControl2
    {
        void CloseForm();
    }

    public interface IFormControl3
    {
        void BringFormToFront();
        void SendFormToBack();
    }

    public interface IFormOwner2
    {
        void NotifyFormClosed(object form);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
    /// <summary>Hands out the host's services by type.</summary>
    public interface IComponentIntegrator : IServiceProvider
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    /// <summary>A status below 0 means the parameter was not found or the call failed.</summary>
    public interface IParameterProviderDN
    {
        void GetParameter_r(string name, ref object value, ref int status);
        void SetParameter_r(string name, object value, ref int status);
    }

    /// <summary>Tells a subscriber of a new value (attribute null) or of an attribute change.</summary>
    public delegate void ParameterChangedHandler(string name, string attribute, object value);

    /// <summary>Named values with subscriptions; GetValue gives null for a name it does not hold.</summary>
    public interface IParameterServer
    {
        object GetValue(string name);
        void SetValue(string name, object value);
        void Subscribe(string name, ParameterChangedHandler handler);
        void Unsubscribe(string name, ParameterChangedHandler handler);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter
{
    public interface IParameterProvider
    {
        object GetParameter(string name);
        void SetParameter(string name, object value);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.BaseView
{
    public interface IBaseView
    {
        void SendMessage(int msg, int wParam, int lParam);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.ScreenManagement
{
    public interface IChannelWindowInfo
    {
        void GetOverlays(int type, ref object overlays);
    }

    public interface IScreenManager
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.HelpManagement
{
    public interface IHelpMgr
    {
        void ShowHelp(object owner, string topic);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.RegionManagement
{
    public enum RegionType
    {
        Closed,
        NotClosed
    }

    public interface IRegionManager
    {
        void GetSelectedRegion(ref object region);
    }

    public interface IIntegrationRegion
    {
        RegionType RegionType { get; }
        void GetSaValue(ref double sa, int first, int last, uint type);
        /// <summary>
        /// Time axis: a long of milliseconds since 1601; ping axes: a uint; distance: a double.
        /// </summary>
        void GetExtension(uint axis, ref object start, ref object stop, ref double startValue, ref double stopValue);
        /// <summary>A float[2, n]: species codes in row 0, percentages in row 1.</summary>
        object SpeciesAssignment { get; set; }
        object GetChannelData(uint type, object channel);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
    public interface IDataSourceManager
    {
        object ActiveDataSource { get; }
    }

    public interface IRemoteApplication
    {
        string UniqueName { get; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    public interface IStatusMessageSink3
    {
        void LogMessage(string message);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.SurveyManagement
{
    public interface ISpecies
    {
        int SpeciesCode { get; }
        string CommonName { get; }
        int Purpose { get; }
    }

    public interface ISurveyManager
    {
        ISpecies[] Species { get; }
        /// <summary>"code,row;code,row", as the interpretation views build it.</summary>
        string SpeciesSortOrder { get; set; }
    }

    public interface ISurveyDatabaseManager
    {
    }
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    public interface ISurveyDatabaseChangeObserver
    {
        void NotifyDatabaseChanged(long hint);
    }

    public interface ISurveyDatabase
    {
        void AddDatabaseChangeObserver(ISurveyDatabaseChangeObserver observer, int whenToNotify);
        void RemoveDatabaseChangeObserver(ISurveyDatabaseChangeObserver observer);
    }

    public class DatabaseChangeObserver
    {
        public enum WhenToNotify
        {
            DBCO_ASYNC = 1
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Object
{
    public interface IObjectRunControl
    {
        void LoadConfiguration(object pUnkConfigManager);
        void AcquireServices(object pUnkRunContext);
        void Start();
        void Stop();
        void ReleaseServices();
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
    public interface IPersistState
    {
        void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum);
        void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
    public interface IStructuredParameterStorage2
    {
        void SetLongValue(string name, int value);
        bool GetLongValue(string name, out int value);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.EKDefinitions
{
    public enum enumBottomLine
    {
        ENUMBOTTOMLINEOFF = 0,
        ENUMBOTTOMLINEON = 1,
        ENUMBOTTOMLINEWHITE = 2
    }

    public enum enumCompressiontype
    {
        ENUM_EXPANSION_MEAN = 0,
        ENUM_EXPANSION_PEAK = 1
    }

    public enum enumTickstype
    {
        ENUM_TICKS_NOT_SET = 0,
        ENUM_TICKS_SET_TO_NONE = 1,
        ENUM_TICKS_SET_TO_PING = 2,
        ENUM_TICKS_SET_TO_TIME = 3,
        ENUM_TICKS_SET_TO_DISTANCE = 4
    }

    public enum enumEchogramType
    {
        ENUM_ECHOGRAM_TYPE_SURFACE_REFERENCE = 1,
        ENUM_ECHOGRAM_TYPE_BOTTOM_REFERENCE = 2,
        ENUM_ECHOGRAM_TYPE_TRAWL_REFERENCE = 3
    }

    public enum enumTrawlLines
    {
        enumTrawlLinesOFF = 0,
        enumTrawlLinesON = 1
    }

    public enum enumViewAxis
    {
        VA_TIME = 0,
        VA_PING = 1,
        VA_PING_INDEX = 2,
        VA_DISTANCE = 3
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.EK60
{
    public enum RegionChannelDataType : uint
    {
        RVAL_SA_VALUE = 0x10,
        RVAL_INTERP_FLAGS = 75
    }
}
