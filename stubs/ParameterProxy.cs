// Stand-in for the parameter proxies of the echo sounder program's shared library (not to be
// had here): named values of a parameter server, polled or subscribed, with pending changes.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public class ParameterProxy
    {
        public enum ChangeType
        {
            /// <summary>The current value, delivered when subscribing or polling.</summary>
            INITIAL_CHANGE,
            /// <summary>A change made on the server after that.</summary>
            CHANGE
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ChangeType changeType;
            public object parameterValue;
        }

        public class AttributeChangeEventArgs : EventArgs
        {
            public ChangeType changeType;
            public string attributeName;
            public object attributeValue;
        }

        public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);
        public delegate void AttributeChangeEventHandler(object sender, AttributeChangeEventArgs args);

        public event ValueChangeEventHandler ValueChangeEvent;
        public event AttributeChangeEventHandler AttributeChangeEvent;

        internal string Name;
        internal object Value;
        internal bool Pending;
        internal ParameterProxySet Set;

        public ParameterProxy Initialize(string name)
        {
            Name = name;
            return this;
        }

        internal void OnServerChange(string attribute, object value, ChangeType changeType)
        {
            if (attribute == null)
            {
                Value = value;
                Pending = false;
                if (ValueChangeEvent != null)
                    ValueChangeEvent(this, new ValueChangeEventArgs { changeType = changeType, parameterValue = value });
            }
            else if (AttributeChangeEvent != null)
            {
                AttributeChangeEvent(this, new AttributeChangeEventArgs { changeType = changeType, attributeName = attribute, attributeValue = value });
            }
        }

        protected void SetPending(object value)
        {
            Value = value;
            Pending = true;
            if (Set != null)
                Set.OnStateChanged();
        }
    }

    public class IntParameterProxy : ParameterProxy
    {
        public int GetValue()
        {
            return Value == null ? 0 : Convert.ToInt32(Value);
        }

        public void SetValue(int value)
        {
            SetPending(value);
        }
    }

    public class StringParameterProxy : ParameterProxy
    {
    }

    /// <summary>
    /// Proxies of one server. A proxy's full name on the server is prefix + "/" + name, the prefix
    /// being the one last given to Subscribe or PollValues.
    /// </summary>
    public class ParameterProxySet
    {
        public delegate void StateChangeEventHandler(object sender, EventArgs e);
        public event StateChangeEventHandler StateChanged;

        private readonly IParameterServer server;
        private readonly List<ParameterProxy> proxies = new List<ParameterProxy>();
        private readonly Dictionary<string, ParameterChangedHandler> subscriptions = new Dictionary<string, ParameterChangedHandler>();
        private string prefix;

        public ParameterProxySet(object server)
        {
            this.server = server as IParameterServer;
        }

        public void Add(ParameterProxy proxy)
        {
            proxy.Set = this;
            proxies.Add(proxy);
        }

        /// <summary>Delivers the current values, then every later change until Terminate.</summary>
        public void Subscribe(string prefix)
        {
            PollValues(prefix);
            foreach (ParameterProxy proxy in proxies)
            {
                ParameterProxy p = proxy;
                ParameterChangedHandler handler = (name, attribute, value) => p.OnServerChange(attribute, value, ParameterProxy.ChangeType.CHANGE);
                subscriptions[FullName(p)] = handler;
                server.Subscribe(FullName(p), handler);
            }
        }

        /// <summary>Reads the current values once.</summary>
        public void PollValues(string prefix)
        {
            this.prefix = prefix;
            foreach (ParameterProxy proxy in proxies)
            {
                object value = server.GetValue(FullName(proxy));
                if (value != null)
                    proxy.OnServerChange(null, value, ParameterProxy.ChangeType.INITIAL_CHANGE);
            }
        }

        public bool HasChanges()
        {
            return proxies.Exists(p => p.Pending);
        }

        /// <summary>Writes the pending values to the server and clears them.</summary>
        public void AcceptChanges()
        {
            foreach (ParameterProxy proxy in proxies.FindAll(p => p.Pending))
            {
                proxy.Pending = false;
                server.SetValue(FullName(proxy), proxy.Value);
            }
            OnStateChanged();
        }

        public void Terminate()
        {
            foreach (KeyValuePair<string, ParameterChangedHandler> s in subscriptions)
                server.Unsubscribe(s.Key, s.Value);
            subscriptions.Clear();
        }

        internal void OnStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }

        private string FullName(ParameterProxy proxy)
        {
            return prefix + "/" + proxy.Name;
        }
    }
}
