using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace ZalteVo.Common
{
	/// <summary>
	/// base class for the UI Automation providers: answers the properties that a derived class
	/// registers once with AddStaticProperty, and the name from GetName.
	/// </summary>
	[ComVisible(true)]
	public abstract class AbstractSimpleProvider : IRawElementProviderSimple
	{
		private readonly Dictionary<int, object> _staticProperties = new Dictionary<int, object>();

		protected void AddStaticProperty(int propertyId, object value)
		{
			_staticProperties[propertyId] = value;
		}

		protected virtual string GetName()
		{
			return null;
		}

		/// <summary>
		/// Only a provider that stands for a window returns its handle; it then gets a host provider.
		/// </summary>
		protected virtual IntPtr GetWindowHandle()
		{
			return IntPtr.Zero;
		}

		#region IRawElementProviderSimple Members

		public virtual object GetPatternProvider(int patternId)
		{
			return null;
		}

		public virtual object GetPropertyValue(int propertyId)
		{
			if (propertyId == AutomationElementIdentifiers.NameProperty.Id)
				return GetName();
			object value;
			return _staticProperties.TryGetValue(propertyId, out value) ? value : null;
		}

		public virtual IRawElementProviderSimple HostRawElementProvider
		{
			get
			{
				IntPtr hwnd = GetWindowHandle();
				return hwnd != IntPtr.Zero ? AutomationInteropProvider.HostProviderFromHandle(hwnd) : null;
			}
		}

		public virtual ProviderOptions ProviderOptions
		{
			get { return ProviderOptions.ServerSideProvider; }
		}
		#endregion
	}
}
