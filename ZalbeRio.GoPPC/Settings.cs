using System;
using System.IO;
using System.Collections.Specialized;


namespace ZalbeRio.GoPPC
{
	/// <summary>
	/// Summary description for Settings.
	/// </summary>
	public class Settings
	{
		#region Data Members

		/// <summary>
		/// Stays null until Fetch runs, so Fetch must be called before SetSetting or UpdateFile.
		/// </summary>
		private NameValueCollection settingsCollection;
		private string file = "";

		#endregion

		#region Constructors and disposer
		/// <summary>
		/// constructor that defaults path to the execution path
		/// </summary>
		public Settings():this("AppConfig.xml"){}

		/// <summary>
		/// Constructor that will load the file 
		/// </summary>
		/// <param name="filePath">The file name, relative to the execution path</param>
		public Settings(string filePath)
		{
			//grab the exe path
			file = Path.GetDirectoryName(
				System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

			// The name is always joined to the program's folder with a backslash, even if it
			// already holds a folder part.
			file = file + "\\" + filePath;

		}

		#endregion

		#region Read and update the file

		/// <summary>
		/// Fetches items from the config file and stores them for local retrieval later.  This method should 
		/// be called before attempting to retrieve items
		/// </summary>
		public void Fetch()
		{
			StreamReader reader = null;
			System.Xml.XmlTextReader xmlReader = null;
			// A fresh collection on every Fetch drops unsaved SetSetting changes; a missing file
			// leaves it empty.
			settingsCollection = new NameValueCollection();
			try
			{
				//check for existance		
				if(File.Exists(file))
				{
					reader = new StreamReader(file);
					xmlReader = new System.Xml.XmlTextReader(reader);
					// External DTDs and entities in the file are not resolved.
					xmlReader.XmlResolver = null;

					//loop throug the elements and get the key + value
					while(xmlReader.Read())
					{
						// Reset for each node, so an add element without a key or value attribute
						// gets an empty string rather than the previous one.
						string key = "";
						string value = "";
						if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name =="add")
						{
							while(xmlReader.MoveToNextAttribute())
							{
								if (xmlReader.Name == "key")
								{
									key = xmlReader.Value;
								}
								else if (xmlReader.Name == "value")
								{
									value = xmlReader.Value;
								}
								
								
							}
							// Add appends to an existing key instead of replacing it, so repeated
							// keys keep every value and GetSetting reads the first.
							settingsCollection.Add(key, value);

						}

					}

					

				}
				
			}
			catch(Exception e)
			{
				throw(e);
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
					
				if (reader != null)
				{
					reader.Close();
				}
			}

		}



		/// <summary>
		/// Gets the setting value requested. or defaults if setting is not set
		/// </summary>
		/// <param name="settingName">Name of the Setting to retrieve</param>
		/// <param name="defaultSetting">Default value</param>
		/// <returns>Setting</returns>
		public string GetSetting(string settingName, string defaultSetting)
		{
			string setting = defaultSetting;

			try
			{
				//keys can be repeatable.  we want the first one
				string[] settings = settingsCollection.GetValues(settingName);
				// An empty stored value falls back to the default. For a missing key GetValues
				// gives null, and the indexing throws into the catch below.
				if (settings[0].Length > 0)
				{
					setting = settings[0];
				}


			}catch(Exception)
			{
				//we don't do anything, just defaults to what was set when the method was called
				//NO MATTER WHAT THE REASON.  will be a key not found, somewhere along the line. No big deal
				//so they use the defaults
			}

			return setting;
		}

		/// <summary>
		/// Sets a setting in the collection.
		/// </summary>
		/// <param name="settingName">name of the setting to change</param>
		/// <param name="newValue">value of the setting to change</param>
		public void SetSetting(string settingName, string newValue)
		{
			try
			{
				// Set replaces every value under the key, or adds the key if it is absent.
				settingsCollection.Set(settingName, newValue);
			}catch(Exception e)
			{
				throw(e);
			}
		}


		/// <summary>
		/// updates the file with any changes made 
		/// </summary>
		public void UpdateFile()
		{
			System.Xml.XmlTextWriter xmlWriter = null;
			try
			{
				
				// Overwrites the file, so the whole collection is written out each time.
				xmlWriter = new System.Xml.XmlTextWriter(file, System.Text.Encoding.UTF8);

				//Xml Boiler Plate for file
				xmlWriter.WriteStartDocument();//<?xml version='1.0'?>
				xmlWriter.WriteStartElement("configuration"); // <configuration>
				xmlWriter.WriteStartElement("appSettings"); //	<appSettings>
			
				// For a repeated key, Get(i) returns its values joined by commas, written as one
				// value.
				for(int i = 0;i < settingsCollection.Count; i++)
				{
					xmlWriter.WriteStartElement("add"); //<add key='akey' value='avalue'/>
					xmlWriter.WriteStartAttribute("key",string.Empty);
					xmlWriter.WriteString(settingsCollection.GetKey(i));
					xmlWriter.WriteEndAttribute(); //closes the attribute - > "
					xmlWriter.WriteStartAttribute("value",string.Empty);
					xmlWriter.WriteString(settingsCollection.Get(i));
					xmlWriter.WriteEndAttribute();
					xmlWriter.WriteEndElement(); // />
				}
				
				
				xmlWriter.WriteEndElement();// </appSettings>
				xmlWriter.WriteEndElement();// </configuration>
				
			}
			catch(Exception e)
			{
				throw(e);
			}
			finally
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close();
				}
			}
		}

		#endregion
	}
}
