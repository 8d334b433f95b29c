using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using System.Xml;
using System.Diagnostics;

namespace ZalbeRio.SmartReadPPC
{
    /// <summary>
    /// Application settings stored as key / value pairs in an XML file
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Uses "AppConfig.xml" as the settings file name, resolved next to the executable by the
        /// other constructor.
        /// </summary>
        public Settings()
            : this ("AppConfig.xml")
        {}

        //Name / value collection storing the entire configuration
        private NameValueCollection settingsCollection = null;
        //The path of the file in memory
        string file = "";

        /// <summary>
        /// Builds the path of the settings file next to the executable
        /// </summary>
        /// <param name="filePath"></param>
        public Settings(String filePath)
        {
            //Save the intialize value locally
            file = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) +
                "\\" + filePath;            
        }
        /// <summary>
        /// This method reads the settings from the file
        /// </summary>
        public void Fetch()
        {
            StreamReader sr = null;
            XmlTextReader xmlReader = null;
            // The collection is replaced before the file is checked. A missing file therefore
            // leaves an empty collection, and GetSetting then returns its defaults.
            settingsCollection = new NameValueCollection();
            try
            {
                //First, verify that the file exists
                if (File.Exists(file))
                {
                    //Create a stream for the configuration file
                    sr = new StreamReader(file);
                    //Create the XMLTextreader from the stream reader
                    xmlReader = new XmlTextReader(sr);
                    // Without a resolver, no external DTD or entity is fetched while the settings
                    // are parsed.
                    xmlReader.XmlResolver = null;
                    //Read through the XML file
                    while (xmlReader.Read())
                    {
                        //Fetch the key and value from it
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Only "add" elements count. The wrapping "configuration" and
                            // "appSettings" elements that UpdateFile writes are read past and not
                            // checked.
                            if (xmlReader.Name == "add")
                            {
                                // An "add" without a key or value attribute is still stored, with
                                // an empty string for whichever one is absent.
                                string key = "";
                                string val = "";
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    //get the key name
                                    if (xmlReader.Name == "key")
                                    {
                                        key = xmlReader.Value;
                                    }
                                    else if (xmlReader.Name == "value")
                                    {
                                        val = xmlReader.Value;
                                    }
                                }
                                //Store this in the collection
                                this.settingsCollection.Add(key, val);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing resets the stack trace, but the finally block below still closes both
                // readers first.
                throw ex;
            }
            finally
            {
                // The XML reader is closed before the stream reader it wraps.
                if (xmlReader != null)
                    xmlReader.Close();
                if (sr != null)
                    sr.Close();
            }
        }
        /// <summary>
        /// Gets the config/file value
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultSetting"></param>
        /// <returns></returns>
        public String GetSetting(String settingName, String defaultSetting)
        {
            // The default is returned when the key is absent, when its first value is empty, and
            // when Fetch has not run yet.
            String rValue = defaultSetting;
            //Get the configuration value
            try
            {
                // GetValues returns null for an unknown key, and indexing it throws into the catch
                // below. If a key appears twice in the file, only the first value is used.
                String[] rValues = this.settingsCollection.GetValues(settingName);
                //If there is one key value... etc
                if (rValues[0].Length > 0)
                {
                    rValue = rValues[0];
                }
            }
            catch (Exception )
            {
                //Null reference exception can be thrown if the name is not found in the collection
                Debug.WriteLine("AppConfiguration key not found");
            }
            return rValue;
        }
        /// <summary>
        /// This public method is called to change an entry in the settings
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="newValue"></param>
        public void SetSetting(String settingName, String newValue)
        {
            // Set replaces every value stored under the key, or adds the key if it is new. Before
            // Fetch the collection is null, so this throws.
            try
            {
                this.settingsCollection.Set(settingName, newValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This method updates the file on disk to reflect any changes
        /// </summary>
        public void UpdateFile()
        {
            //Create an XML writer to write out the xml file
            XmlTextWriter writer = null;
            try
            {
                //Write out the actual file
                writer = new XmlTextWriter(file, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");
                // This element layout is the one Fetch reads back: each pair becomes an "add"
                // element with "key" and "value" attributes.
                writer.WriteStartElement("appSettings");
                //Write out the add keyword for every value in the name value collection
                for (int i = 0; i < this.settingsCollection.Count; i++)
                {
                    writer.WriteStartElement("add");
                    writer.WriteStartAttribute("key", string.Empty);
                    writer.WriteString(settingsCollection.GetKey(i));
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("value", string.Empty);
                    writer.WriteString(settingsCollection.Get(i));
                    writer.WriteEndAttribute();
                    writer.WriteEndElement();
                }
                // The first call closes appSettings and the second closes configuration.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
