/*
 * Holds one connection's identity, display name, optional login provider id and a key/value
 * property collection, from which DataSourceUri and DataAdapterId are derived. Constructors and
 * SyncProperties derive those typed values through AssignProperties, which also turns a legacy
 * Type entry into a DataAdapterId entry. ReadXml and WriteXml map the object to a connectionInfo
 * element with id, name and loginProviderId attributes and one property child per entry. Only Name
 * changes raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using System.Runtime.CompilerServices;

namespace ElvaVio.Connection
{
	[DebuggerDisplay("{Name} ({Id})")]
	public class ConnectionInfo : IXmlSerializable, INotifyPropertyChanged
	{
		private const string IdAttributeName = "id";
		private const string NameAttributeName = "name";
		private const string LoginProviderIdAttributeName = "loginProviderId";

		private const string AdapterTypeName = "Type";
		private const string FinsAdapterName = "fins";
		private const string FinancialsAdapterName = "financials";

		private string name;

		/// <summary>
		/// Backing store for every entry; the typed properties are derived from it, and the
		/// collection constructors and SetProperties replace it with the caller's instance.
		/// </summary>
		private ConnectionPropertyCollection properties = new ConnectionPropertyCollection();
		public const string ElementName = "connectionInfo";

		public event PropertyChangedEventHandler PropertyChanged;

		public bool HasBeenModified { get; protected set; }
		public Guid Id { get; private set; } = Guid.NewGuid();

		public string Name
		{
			get => name;
			set
			{
				if(name != value)
				{
					name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		public Uri DataSourceUri { get; set; }

		public string LoginProviderId { get; set; }

		public IEnumerable<ConnectionProperty> Properties => properties;

		public int? DataAdapterId { get; protected set; }

		public ConnectionInfo()
		{
		}

		/// <summary>
		/// Uses the key DataSourceUri, which AssignProperties and ReadXml map back to the typed
		/// property.
		/// </summary>
		public ConnectionInfo(Uri dataSourceUri)
			: this(dataSourceUri, nameof(DataSourceUri))
		{
		}

		/// <summary>
		/// Only absolute http or https addresses pass. Derived types may choose another key, which
		/// AssignProperties does not map to DataSourceUri.
		/// </summary>
		protected ConnectionInfo(Uri dataSourceUri, string propertyKey)
		{
			if(propertyKey == null)
			{
				throw new ArgumentNullException(paramName: nameof(propertyKey));
			}

			if(dataSourceUri == null)
			{
				throw new ArgumentNullException(paramName: nameof(dataSourceUri));
			}

			if(dataSourceUri.IsAbsoluteUri == false)
			{
				throw new ArgumentException(message: "Value must be an absolute URI.", paramName: nameof(dataSourceUri));
			}

			if(dataSourceUri.Scheme != Uri.UriSchemeHttp && dataSourceUri.Scheme != Uri.UriSchemeHttps)
			{
				throw new ArgumentException(message: "The URI scheme must be HTTP or HTTPS.", paramName: nameof(dataSourceUri));
			}

			DataSourceUri = dataSourceUri;

			properties.Add(new ConnectionProperty(key: propertyKey, value: DataSourceUri.AbsoluteUri));
			SetDefaultName();
		}

		public ConnectionInfo(Uri dataSourceUri, int dataAdapterId)
			: this(dataSourceUri, nameof(DataSourceUri))
		{
			DataAdapterId = dataAdapterId;

			// The id is kept both typed and as an invariant-culture entry, so 12 also becomes the
			// entry DataAdapterId=12.
			properties.Add(new ConnectionProperty(key: nameof(DataAdapterId), value: dataAdapterId.ToString(CultureInfo.InvariantCulture)));
		}

		public ConnectionInfo(ConnectionPropertyCollection properties)
		{
			// The caller's collection becomes the store itself, so later edits through either
			// reference are shared; the name then defaults from the fresh Id.
			this.properties = properties ?? throw new ArgumentNullException(paramName: nameof(properties));

			AssignProperties(properties);

			SetDefaultName();
		}

		public ConnectionInfo(string name, ConnectionPropertyCollection properties)
			: this(properties)
		{
			if(string.IsNullOrEmpty(name))
			{
				throw new ArgumentException(message: "Value can't be null or empty.", paramName: NameAttributeName);
			}

			Name = name;
		}

		protected ConnectionInfo(ConnectionInfo info)
			: this(info, null)
		{
		}

		protected ConnectionInfo(ConnectionInfo info, int? adapterId)
		{
			if(info == null)
			{
				throw new ArgumentNullException(paramName: nameof(info));
			}

			// Set before AssignProperties, so a DataAdapterId or Type entry among the copied
			// properties overrides adapterId. The copy keeps the source's Id.
			DataAdapterId = adapterId;

			Id = info.Id;
			Name = info.Name;
			LoginProviderId = info.LoginProviderId;
			properties = new ConnectionPropertyCollection(info.Properties);

			AssignProperties(properties);
		}

		#region IXmlSerializable Members
		#region IXmlSerializable.GetSchema()

		public XmlSchema GetSchema()
		{
			/* The IXmlSerializable documentation recommends to return NULL here and signal any deserialization problems via ReadXml(). */
			return null;
		}
		#endregion

		#region IXmlSerializable.ReadXml()

		public void ReadXml(XmlReader reader)
		{
			if(reader == null)
			{
				throw new ArgumentNullException(paramName: nameof(reader));
			}

			// Attributes are read before moving into the element; setting Name raises
			// PropertyChanged.
			Id = reader.GetAttributeValue<Guid>(attributeName: IdAttributeName);
			Name = reader.GetAttribute(name: NameAttributeName);
			LoginProviderId = reader.GetAttribute(name: LoginProviderIdAttributeName);

			// A self-closing element has no children, so it is skipped whole and the collection
			// stays as it was.
			if(reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			reader.ReadStartElement();
			while(reader.MoveToContent() == XmlNodeType.Element)
			{
				if(string.CompareOrdinal(reader.LocalName, "property") == 0)
				{
					string key = reader.GetAttribute(name: "key");
					string value = reader.GetAttribute(name: "value");

					// A key already present keeps its existing value, so entries added earlier win
					// over the XML.
					if(properties.Contains(key) == false)
					{
						properties.Add(new ConnectionProperty(key: key, value: value));
					}

					if(key == nameof(DataSourceUri))
					{
						// Unparsable or relative text gives null here; a non-numeric DataAdapterId
						// leaves the previous value.
						DataSourceUri = GetUri(value: value);
					}
					else if(key == nameof(DataAdapterId) && int.TryParse(s: value, out int dataAdapterId))
					{
						DataAdapterId = dataAdapterId;
					}

					reader.Read();
				}
				else
				{
					reader.Skip();
				}
			}

			reader.Read();
		}
		#endregion

		#region IXmlSerializable.WriteXml()

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(paramName: nameof(writer));
			}

			// With no entries nothing is written, not even an empty element.
			if (properties.Count == 0)
			{
				return;
			}

			// This sets Name on the object itself before writing.
			if (string.IsNullOrEmpty(Name))
			{
				SetDefaultName();
			}

			// XElement ignores a null child, so the loginProviderId attribute is omitted when
			// empty.
			writer.Write(new XElement(name: ElementName,
				new XAttribute(name: IdAttributeName, Id),
				new XAttribute(name: NameAttributeName, Name),				
				string.IsNullOrEmpty(LoginProviderId) ? null : new XAttribute(name: LoginProviderIdAttributeName, LoginProviderId),
				properties.Select(p => new XElement(name: "property",
					new XAttribute(name: "key", p.Key),
					new XAttribute(name: "value", p.Value)
				))));
		}
		#endregion
		#endregion

		protected void AddProperty(ConnectionProperty property)
		{
			properties.Add(property);
		}

		protected void AddProperty(string key, string value)
		{
			properties.Add(new ConnectionProperty(key: key, value: value));
		}

		protected bool RemoveProperty(string key)
		{
			return properties.Remove(key);
		}

		public bool HasProperty(string key)
		{
			return properties.Contains(key);
		}

		/// <summary>
		/// Each value metadata replaces its key: the old entry is removed and a new one added
		/// unless StringValue is null, which leaves the key absent. SyncProperties then re-derives
		/// the typed values.
		/// </summary>
		public void ApplyPropertyValues(IEnumerable<ConnectionPropertyMetadata> metadata)
		{
			foreach(IValueConnectionPropertyMetadata valueMetadata in metadata.OfType<IValueConnectionPropertyMetadata>())
			{
				if(HasProperty(key: valueMetadata.PropertyKey))
				{
					RemoveProperty(key: valueMetadata.PropertyKey);
				}

				if(valueMetadata.StringValue != null)
				{
					AddProperty(key: valueMetadata.PropertyKey, value: valueMetadata.StringValue);
				}
			}

			SyncProperties();
		}

		/// <summary>
		/// Id is not compared, so copies with different Ids can still be equivalent. The count
		/// check plus a lookup per key means any extra key on either side gives false.
		/// </summary>
		public bool IsEquivalentTo(ConnectionInfo other)
		{
			if(other == null)
			{
				return false;
			}

			if(!string.Equals(a: Name, b: other.Name, comparisonType: StringComparison.Ordinal))
			{
				return false;
			}

			if(!string.Equals(a: LoginProviderId, b: other.LoginProviderId, comparisonType: StringComparison.Ordinal))
			{
				return false;
			}

			if(properties.Count != other.properties.Count)
			{
				return false;
			}

			foreach (ConnectionProperty property in properties)

			{
				ConnectionProperty otherProperty = other.properties.GetProperty(propertyName: property.Key);

				if (otherProperty == null)
				{
					return false;
				}

				if (!property.Equals(obj: otherProperty))
				{
					return false;
				}
			}

			return true;
        }

		public string GetPropertyValue(string key)
		{
			return properties.GetProperty(propertyName: key)?.Value;
		}

		protected virtual void SyncProperties()
		{
			AssignProperties(properties);
		}

		/// <summary>
		/// Replaces the store without re-deriving DataSourceUri or DataAdapterId.
		/// </summary>
		internal void SetProperties(ConnectionPropertyCollection properties)
		{
			this.properties = properties ?? throw new ArgumentNullException(paramName: nameof(properties));
		}

		/// <summary>
		/// A default name keeps showing the previous Id.
		/// </summary>
		internal void UpdateId(Guid id)
		{
			Id = id;
		}

		protected static Uri GetUri(string value)
		{
			return GetUri(value: value, defaultUri: null);
		}

		/// <summary>
		/// Any scheme is accepted as long as the address is absolute; "reports/a" fails to parse
		/// and defaultUri is returned.
		/// </summary>
		protected static Uri GetUri(string value, Uri defaultUri)
		{
			Uri.TryCreate(uriString: value, uriKind: UriKind.Absolute, result: out Uri dataSourceUri);

			return dataSourceUri ?? defaultUri;
		}

		protected bool? IsPropertyDefault(string propertyKey)
		{
			return properties?.GetProperty(propertyName: propertyKey)?.IsDefault;
		}

		private void AssignProperties(ConnectionPropertyCollection properties)
		{
			if(properties == null)
			{
				throw new ArgumentNullException(paramName: nameof(properties));
			}

			// Walks indexes from the last down to zero, reading through Properties, so callers
			// pass the current store.
			for(int i = properties.Count - 1; i >= 0; i--)
			{
				ConnectionProperty property = Enumerable.ElementAt(Properties, index: i);

				switch(property.Key)
				{
					case nameof(DataSourceUri):
						DataSourceUri = GetUri(value: property.Value);
						break;

					case AdapterTypeName:
						// "fins" or "financials" in any letter case map to the older Financials
						// adapter, and any other value, null included, to OpenReports; the Type
						// entry is then replaced, so Type=FINS becomes a DataAdapterId entry
						// holding the Financials number.
						if(property.Value?.Equals(FinancialsAdapterName, StringComparison.OrdinalIgnoreCase) == true ||
							property.Value?.Equals(FinsAdapterName, StringComparison.OrdinalIgnoreCase) == true)
						{
							DataAdapterId = (int)OldDataAdapterSupport.Financials;
						}
						else
						{
							DataAdapterId = (int)DataAdapterSupport.OpenReports;
						}

						RemoveProperty(key: AdapterTypeName);
						AddProperty(key: nameof(DataAdapterId), value: DataAdapterId.Value.ToString(CultureInfo.InvariantCulture));
						break;

					case nameof(DataAdapterId):
						if(int.TryParse(s: property.Value, out int dataAdapter))
						{
							DataAdapterId = dataAdapter;
						}
						break;
                    default:						
						break;
                }
			}
		}

		private void SetDefaultName()
		{
			// The N format yields 32 hex digits without hyphens.
			Name = Id.ToString("N", CultureInfo.InvariantCulture);
		}

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName)) return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
