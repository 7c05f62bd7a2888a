using System;
using System.Configuration;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Schema;

namespace Galdenia.Installerlibs
{
	/// <summary>
	/// Stores user-scoped settings in one XML file per program version, validated against a schema
	/// next to the working directory. Application-scoped settings are neither read nor written.
	/// </summary>
	public class CyLocalFileSettingsProvider : SettingsProvider, IApplicationSettingsProvider
	{
		// Constructor.
		public CyLocalFileSettingsProvider() : base()
		{
		}

		/// <summary>
		/// This value is used to lock down any values read from lightweight filesystem cache for the user settings.
		/// </summary>
		private static System.Threading.ReaderWriterLock m_rwLock = new System.Threading.ReaderWriterLock();
		/// <summary>
		/// This is the namespace that is used to validate the filecache we use.
		/// </summary>
		private static readonly string m_namespace = "http://galdenia.com/xsd/cylocalfilesettingsprovider";
			
		/// <summary>
		/// This holds the process name, we made a static readonly field
		/// so that it would only be created once.
		/// </summary>
		private static readonly string m_appName = BrileRaBase.GetExecutableName();
			
		// This is a string that holds the filename to the cache on the filesystem.
		private static readonly string m_filename = "user.config";

		// This is a static readonly string so we only check and create the folders for the path once.
		private static readonly string m_path = Path.Combine(BrileRaBase.GetAppDataPath(), m_filename);

		// This is the path to the schema we are using to validate the xml with the files we are storing like a DB.
		private static readonly string m_validationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory , "cylocalfilesettingsprovider.xsd");
		
		/// <summary>
		/// Get the path we use to write to the local filesystem.
		/// </summary>
		public static string LocalSettingsPath
		{
			get { return m_path; }
		}

		///<summary>
		/// This function allows us to set and retrieve the name of the application
		/// we will use to save properties to.
		/// In this case, we return a string with the name of the file in the designer
		/// that uses this call.
		///</summary>
		public override string ApplicationName
		{
			get
			{
				return m_appName;
			}
			// Ignored so the name always matches the executable and the settings folder.
			set
			{
				// no need to set this.
			}
		}

		/// <summary>
		/// Base initialize takes the name and configuration of the owning app.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="config"></param>
		public override void Initialize(string name, NameValueCollection config)
		{
			// The provider name passed in is replaced by the executable name.
			base.Initialize(m_appName, config);
		}

		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
		{
			// Create new collection of values.
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

			// Read the file into memory if it is available.
			XmlDocument doc = GetFile(m_path);
			XmlNamespaceManager mgr = null;
			if (null != doc)
			{
				mgr = new XmlNamespaceManager(doc.NameTable);
				mgr.AddNamespace("de", m_namespace);
			}

			foreach (SettingsProperty property in collection)
			{
				if (IsUserScoped(property))
				{
					SettingsPropertyValue value = new SettingsPropertyValue(property);

					// Settings missing from the file, or all of them when the file is absent or
					// corrupt, get a null serialized value so the default is used.
					value.SerializedValue = GetValue(context["GroupName"].ToString(), value.Name, doc, mgr);
					value.IsDirty = false;

					values.Add(value);
				}
			}

			return values;
		}

		/// <summary>
		/// This is a function that allows us to set the property value(s)
		/// with the property values provided from our settings file.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="collection"></param>
		public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
		{
			// Check to see if the file exists, if not then we create it.
			if (EnsureFileExistance(m_path))
			{
				// read the file into our cache.
				XmlDocument doc = GetFile(m_path);
				XmlNamespaceManager mgr = null;
				if (null != doc)
				{
					mgr = new XmlNamespaceManager(doc.NameTable);
					mgr.AddNamespace("de", m_namespace);
				}
				// if this file doesn't exist then we aren't going to have room to write the contents.
				if (null != doc)
				{
					foreach (SettingsPropertyValue value in collection)
					{
						// Only changed, non-null user settings are written; others keep what the
						// file already holds.
						if ((IsUserScoped(value.Property) && (value.IsDirty && (null != value.SerializedValue))))
						{
							SetValue(value.SerializedValue.ToString(), context["GroupName"].ToString(), value.Name, ref doc, mgr);
						}
					}
					SetFile(doc, m_path);
				}
			}
		}

		private string GetRootXPath()
		{
			return "/de:usersettings";
		}
		private string GetGroupXPath(string groupName)
		{
			// Names go into the XPath unescaped; a group or setting name with a double quote
			// breaks the query.
			return GetRootXPath() + "/de:group[@name = \"" + groupName + "\"]";
		}
		private string GetSettingXPath(string groupName, string settingName)
		{
			return GetGroupXPath(groupName) + "/de:setting[@name = \"" + settingName + "\"]";
		}
		private string GetValueXPath(string groupName, string settingName)
		{
			return GetSettingXPath(groupName, settingName) + "/de:value";
		}

		/// <summary>
		/// This function takes a path then checks to see if the file we need to get exists,
		/// if it does, it will grab the file validate it, then return it with it's contents translated
		/// to an XmlDocument, otherwise it will move the file to a similarly named file with corrupt appended to the
		/// end, then return null.
		/// </summary>
		/// <returns></returns>
		private XmlDocument GetFile(string path)
		{
			// create and initialize a default xmldocument.
			XmlDocument ret = null;

			// check to see if the file exists.
			if (File.Exists(path))
			{
				// file exists so we instantiate a new document, and start filling it will the contents of the sent xml file.
				ret = new XmlDocument();
				try
				{
			 		FileStream fileStream = null;
					string exceptionMessage = String.Empty;
					// Retries the open up to 200 times 10 ms apart, about two seconds, while
					// another process holds the file.
					for (int i = 0; i < 200; i++)
					{
						try
						{
							fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
							// if we haven't thrown an exception then we have it so break out of the for.
							break;
						}
						catch (Exception exception)
						{
							// exception thrown so we sleep for 10 milliseconds, and try again.
							System.Threading.Thread.Sleep(10);
							exceptionMessage = exception.Message;
						}
					}
					if (null == fileStream)
					{
						// no file stream so no danger of mistakes, then return null.
						return null;
					}
					// Create schema validation for the xml.
					XmlSchemaSet schema = new XmlSchemaSet();
					// Validation errors throw while loading, which sends the file to the corrupt
					// branch below.
					schema.Add(m_namespace, m_validationPath);
					// create the validation settings.
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.ValidationType = ValidationType.Schema;
					settings.Schemas = schema;
					// We are about to read the files, so we lock them for read.
					m_rwLock.AcquireReaderLock(60000);
					// Create new reader.
					try
					{
						XmlReader reader = null;
						try
						{
							reader = XmlReader.Create(fileStream, settings);
							// Load the xml into our cache.
							ret.Load(reader);
						}
						finally
						{
							if (null != reader)
							{
								((IDisposable)reader).Dispose();
							}
						}
					}
					// This exception checks to see if the file is broken then moves it aside so we still have it.	
					catch (Exception)
					{
						// close the filestream.
						fileStream.Close();
						// append the current time to the filename.
						string timeString = DateTime.Now.ToFileTime().ToString();
						// A file that fails to parse or validate is renamed with the file time
						// appended, so it is kept for inspection and a fresh file is created on
						// the next save.
						File.Move(path, path + "." + timeString + ".corrupt");

						// return null since file was corrupt.
						ret = null;
					}
					finally
					{
						m_rwLock.ReleaseReaderLock();
						// Dispose after Close in the catch is harmless; a closed stream may be
						// disposed again.
						fileStream.Dispose();
					}
				}
					// when the lock times out we get the applicationexception.
				catch (ApplicationException)
				{
					ret = null;
				}
			}
			return ret;
		}

		private void SetFile(XmlDocument doc, string path)
		{
			// if the document is null then we shouldn't do anything.
			if (null != doc)
			{
				try
				{
					FileStream fileStream = null;
					string exceptionMessage = String.Empty;
					for (int i = 0; i < 200; i++)
					{
						try
						{
							// FileMode.Create truncates the file as soon as it opens, before the
							// document is saved.
							fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
							// if we haven't thrown an exception then we have it so break out of the for.
							break;
						}
						catch (Exception exception)
						{
							// exception thrown so we sleep for 10 milliseconds, and try again.
							System.Threading.Thread.Sleep(10);
							exceptionMessage = exception.Message;
						}
					}
					// if we still don't have our filestream, then nothing we can do, we'll just have to continue on.
					if (null == fileStream)
					{
						return;
					}
					// Next we lock the file for write.
					m_rwLock.AcquireWriterLock(60000);
					try
					{
						doc.Save(fileStream);
					}
					finally
					{
						m_rwLock.ReleaseWriterLock();
						fileStream.Dispose();
					}
				}
					// When the lock times out we get the application exception.
				catch (ApplicationException)
				{ }
			}
		}
		private Object GetValue(String group, String name, XmlDocument doc, XmlNamespaceManager mgr)
		{
			if (null != doc)
			{
				XPathNavigator navigator = doc.CreateNavigator();

				XPathNavigator result = navigator.SelectSingleNode(GetValueXPath(group, name), mgr);

				if (null != result)
				{
					return result.Value;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns true when the file already exists or was created with an empty root; false when
		/// creation failed or the lock timed out.
		/// </summary>
		private bool EnsureFileExistance(String path)
		{
			if (!File.Exists(path))
			{
				// Create the directory if it doesn't exist.
				Directory.CreateDirectory((Path.GetDirectoryName(path)));

				try // went to get a lock, have to make it contiguous
				{
					m_rwLock.AcquireWriterLock(60000);
					try
					{
						// File doesn't exist so we create it.
						// This is the filestream we use to create the file.
						using (FileStream writesStream = File.Create(path))
						{
							using (XmlTextWriter writesWriter = new XmlTextWriter(writesStream, Encoding.ASCII))
							{
								writesWriter.Formatting = Formatting.Indented;
								writesWriter.Namespaces = true;

								writesWriter.WriteStartDocument();

								writesWriter.WriteStartElement("usersettings");
								// The root must carry the schema namespace or the "de" XPath
								// queries and validation would not match it.
								writesWriter.WriteAttributeString("xmlns", m_namespace);
								writesWriter.WriteEndElement();

								writesWriter.WriteEndDocument(
								);
							}
						}
					}
					catch (Exception exception)
					{
						// If we have a write error, break out with a failure.
						Trace.Assert(false, exception.Message);
						return false;
					}
					finally
					{
						m_rwLock.ReleaseWriterLock();
					}
				}
					// If the lock times out we catch the application exception.
				catch (ApplicationException)
				{ return false; }
			}
			return true;
		}
		private void SetValue(String value, String group, String name, ref XmlDocument doc, XmlNamespaceManager mgr)
		{
			if (null != doc)
			{
				XPathNavigator navigator = doc.CreateNavigator();

				XPathNavigator result = navigator.SelectSingleNode(GetValueXPath(group, name), mgr);
				if (null != result)
				{
					result.SetValue(value);
				}
				else
				{
					result = navigator.SelectSingleNode(GetGroupXPath(group), mgr);
					if (null == result)
					{
						result = navigator.SelectSingleNode(GetRootXPath(), mgr);
						// Elements are appended with a null namespace, which XPathNavigator takes
						// as the parent's namespace, so new nodes stay in the settings namespace
						// and the "de" queries find them.
						result.AppendChildElement(null, "group", null, String.Empty);

						// The new group is found again as the last one, because AppendChildElement
						// does not move the navigator onto it.
						result = navigator.SelectSingleNode(GetRootXPath() + "/de:group[last()]", mgr);
						result.CreateAttribute(null, "name", null, group);

						result = navigator.SelectSingleNode(GetGroupXPath(group), mgr);
					}

					result.AppendChildElement(null, "setting", null, String.Empty);

					result = navigator.SelectSingleNode(GetGroupXPath(group) + "/de:setting[last()]", mgr);
					result.CreateAttribute(null, "name", null, name);
					result.AppendChildElement(null, "value", null, value);
			}
			}
		}

		/// <summary>
		/// Checks whether the property carries the user scoped setting attribute.
		/// </summary>
		/// <param name="prop"></param>
		/// <returns></returns>
		private bool IsUserScoped(SettingsProperty prop)
		{
			// Checks the exact type, so a class derived from UserScopedSettingAttribute is not
			// counted.
			foreach (DictionaryEntry entry in prop.Attributes)
			{
				Attribute attribute = (Attribute)entry.Value;
				if (attribute.GetType() == typeof(UserScopedSettingAttribute))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the settings file of the closest older version that has one,
		/// or an empty string when there is none.
		/// </summary>
		/// <returns></returns>
		private string GetPreviousPath()
		{
			// Makes sure the current file, and so its folder, exists, so the current folder is in
			// the list and IndexOf finds it.
			if (EnsureFileExistance(m_path))
			{
				string appFolder = Path.GetDirectoryName(Path.GetDirectoryName(m_path));
				string versionFolder = Path.GetDirectoryName(m_path);
				string[] versionFolders = Directory.GetDirectories(appFolder);
				Array.Sort<string>(versionFolders, new PathEndingInVersionComparer());
				string previousPath = String.Empty;
				// Walks down from the folder just below the current version, so the nearest older
				// version with a file wins; if the current folder is first, nothing is found.
				for (int i = Array.IndexOf<string>(versionFolders, versionFolder) - 1; i >= 0; i--)
				{
					if (File.Exists(Path.Combine(versionFolders[i], m_filename)))
					{
						previousPath = Path.Combine(versionFolders[i], m_filename);
						break;
					}
				}
				return previousPath;
			}
			return String.Empty;
		}

		public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
		{
			SettingsPropertyValue value = new SettingsPropertyValue(property);
			string previousPath = GetPreviousPath();
			if (!String.IsNullOrEmpty(previousPath) && IsUserScoped(property))
			{
				XmlDocument doc = GetFile(previousPath);
				XmlNamespaceManager mgr = null;
				if (null != doc)
				{
					mgr = new XmlNamespaceManager(doc.NameTable);
					mgr.AddNamespace("de", m_namespace);
				}
				if (null == doc)
				{
					value.PropertyValue = null;
				}
				else
				{
					value.SerializedValue = GetValue(context["GroupName"].ToString(), value.Name, doc, mgr);
					value.IsDirty = false;
				}
			}
			else
			{
				// Empty when there is no older file or the setting is not user scoped.
				value.PropertyValue = null;
			}
			return value;
		}

		/// <summary>
		/// Removes the whole group of the context from the settings file.
		/// </summary>
		/// <param name="context"></param>
		public void Reset(SettingsContext context)
		{
			XmlDocument doc = GetFile(m_path);
			XmlNamespaceManager mgr = null;
			if (null != doc)
			{
				mgr = new XmlNamespaceManager(doc.NameTable);
				mgr.AddNamespace("de", m_namespace);
			}
			if (null != doc)
			{
				XPathNavigator navigator = doc.CreateNavigator();
				XPathNavigator group = navigator.SelectSingleNode(GetGroupXPath(context["GroupName"].ToString()), mgr);
				if (null != group)
				{
					group.DeleteSelf();
					SetFile(doc, m_path);
				}
			}
		}

		/// <summary>
		/// Removes the named settings of the context's group from the settings file.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="settings"></param>
		public void ResetSettings(SettingsContext context, params string[] settings)
		{
			XmlDocument doc = GetFile(m_path);
			XmlNamespaceManager mgr = null;
			if (null != doc)
			{
				mgr = new XmlNamespaceManager(doc.NameTable);
				mgr.AddNamespace("de", m_namespace);
				string groupName = context["GroupName"].ToString();
				XPathNavigator navigator = doc.CreateNavigator();
				XPathNavigator group = navigator.SelectSingleNode(GetGroupXPath(groupName), mgr);
				if (null != group)
				{
					foreach (string setting in settings)
					{
						XPathNavigator settingNode = group.SelectSingleNode(GetSettingXPath(groupName, setting), mgr);
						if (null != settingNode)
						{
							settingNode.DeleteSelf();
						}
					}
					SetFile(doc, m_path);
				}
			}
		}

		/// <summary>
		/// Copies the context's group from the settings file of the previous version into the current one.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="properties"></param>
		public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
		{
			if (EnsureFileExistance(m_path))
			{
				string previousPath = GetPreviousPath();
				if (!String.IsNullOrEmpty(previousPath))
				{
					XmlDocument previousDoc = GetFile(previousPath);
					XmlNamespaceManager previousMgr = null;
					if (null != previousDoc)
					{
						previousMgr = new XmlNamespaceManager(previousDoc.NameTable);
						previousMgr.AddNamespace("de", m_namespace);
					}
					if (null != previousDoc)
					{
						XPathNavigator previousNavigator = previousDoc.CreateNavigator();
						XPathNavigator previousGroup = previousNavigator.SelectSingleNode(GetGroupXPath(context["GroupName"].ToString()), previousMgr);
						if (null != previousGroup)
						{
							// Removes the current group before copying, so the old group replaces it
							// instead of giving two groups of the same name.
							Reset(context);
							XmlDocument doc = GetFile(m_path);
							XmlNamespaceManager mgr = null;
							if (null != doc)
							{
								mgr = new XmlNamespaceManager(doc.NameTable);
								mgr.AddNamespace("de", m_namespace);
							}
							if (null != doc)
							{
								XPathNavigator navigator = doc.CreateNavigator();
								XPathNavigator root = navigator.SelectSingleNode(GetRootXPath(), mgr);
								if (null != root)
								{
									// Appending from another document copies the node, so the
									// older file is left unchanged.
									root.AppendChild(previousGroup);
									SetFile(doc, m_path);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Orders folders whose names are dotted version numbers.
		/// </summary>
		private class PathEndingInVersionComparer : IComparer<string>
		{
			/// <summary>
			/// Compares number by number over x's parts; with "1.2" and "1.2.3" the extra part is
			/// ignored and they are equal. A folder name that is not all numbers makes int.Parse
			/// throw.
			/// </summary>
			public int Compare(string x, string y)
			{
				string xName = Path.GetFileName(x);
				string yName = Path.GetFileName(y);
				string[] xParts = xName.Split(new char[] { '.' });
				string[] yParts = yName.Split(new char[] { '.' });
				for (int i = 0; i < xParts.Length; i++)
				{
					int xNumber = int.Parse(xParts[i]);
					int yNumber = int.Parse(yParts[i]);
					if (xNumber < yNumber)
					{
						return -1;
					}
					if (xNumber > yNumber)
					{
						return 1;
					}
				}
				return 0;
			}
		}
	}
	public class CyApplicationSettingsBase : ApplicationSettingsBase
	{
        private event EventHandler m_preferencesChangedEvent;
        public event EventHandler PreferencesChangedEvent
		{
			add 
			{
				lock (m_lock)
				{ m_preferencesChangedEvent += value; }
			}
			remove
			{
				lock (m_lock)
				{ m_preferencesChangedEvent -= value; }
			}
		}
		private void app_AppExit(object sender, EventArgs e)
		{
			Save();
			Application.Idle -= new EventHandler(OnIdle);
		}
		/// <summary>
		/// Saves the settings through the base class.
		/// </summary>
		public override void Save()
		{
			base.Save();
		}

		/// <summary>
		/// Here, we mark the settings as pending so the idle handler reports the change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			lock (m_lock)
			{
				// Only a flag is set here; listeners are told once on the next idle, so a burst of
				// changes raises one event.
				pending = true;
			}
			base.OnPropertyChanged(sender, e);
		}


		/// <summary>
		/// Here, we reset pending to false in case future changes are posted, and let 
		/// the preferences changed event handlers know that the settings changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnIdle(object sender, EventArgs e)
		{
			if (pending)
			{
				pending = false;

				BrileRaBase.RaiseEvent(m_preferencesChangedEvent, sender, e, m_lock);
			}

		}
        readonly object m_lock = new object();
		/// <summary>
		/// This function resets the settings after saving the user settings.
		/// </summary>
		/// <param name="settings"></param>
		public void ResetSetting(params string[] settings)
		{
			// Saves first so pending changes reach the file before the named settings are removed,
			// then Reload picks up defaults for them.
			Save();
			// Every provider is cast to CyLocalFileSettingsProvider; another provider type throws
			// here.
			foreach (CyLocalFileSettingsProvider provider in Providers)
			{
				provider.ResetSettings(Context, settings);
			}

			Reload();
		}
        private bool pending;
	}
}
