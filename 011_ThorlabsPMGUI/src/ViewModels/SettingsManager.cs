/*
 * Keeps an in-memory list of setting objects, loads it from an XML file, writes it back, and
 * exchanges entries with the rest of the GUI through Prism events. The constructor subscribes to
 * two events. SaveSettings payloads are inserted into the list or replace an existing entry by
 * type and UniqueIdentifier. UpdateSettingRequest is answered by publishing the matching stored
 * entry as UpdateSettings. LoadSettings must run before SaveSettings, because it sets the file
 * path that both reading and writing use. Loading publishes the whole list as UpdateSettings, so
 * subscribers receive either a single setting or a List<object>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.ViewModels
{
    public class SettingsManager
    {
        private IEventAggregator eventAggregator;
        private IMessenger logger;
        /// <summary>
        /// Set only by LoadSettings and null until then.
        /// </summary>
        private string SettingsFilePath;

        public SettingsManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            eventAggregator.GetEvent<SaveSettings>().Subscribe(SaveSettingsMethod);
            eventAggregator.GetEvent<UpdateSettingRequest>().Subscribe(UpdateSettingRequestMethod);
        }

        // settings serialized through this list
        [XmlArray]
        private List<object> serializableList = new List<object>();

        /// <summary>
        /// If a file exists at path, that file is used. Otherwise, including for the default empty
        /// path, the fixed file under the user's ApplicationData folder is chosen, its folder is
        /// created if needed, and the file is read only if present. Either way SettingsFilePath
        /// ends up set, so a later SaveSettings writes there even when nothing was read.
        /// </summary>
        public void LoadSettings(string path = "")
        {
            if (File.Exists(path))
            {
                this.SettingsFilePath = path;
                DeserializeSettings(this.SettingsFilePath);
            }
            else
            {
                this.SettingsFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                this.SettingsFilePath += @"\Thorlabs\Optical Parameter Monitor";
                if (!Directory.Exists(this.SettingsFilePath))
                {
                    Directory.CreateDirectory(this.SettingsFilePath);
                }

                this.SettingsFilePath += @"\OpticalParameterMonitorSettings.xml";
                if (File.Exists(this.SettingsFilePath))
                {
                    DeserializeSettings(this.SettingsFilePath);
                }
            }
        }
        /// <summary>
        /// Stores a BaseSettings payload, replacing an existing entry or adding a new one. The
        /// first stored entry with the exact same runtime type and the same non-empty
        /// UniqueIdentifier is replaced in place; otherwise the payload is appended. For example,
        /// saving two objects of one type, both with identifier "A", leaves one entry, the later
        /// one. With empty identifiers both are kept, because an empty stored identifier never
        /// matches. Null and non-BaseSettings payloads are ignored.
        /// </summary>
        public void SaveSettingsMethod(object setting)
        {
            if (setting != null)
            {
                if (setting is BaseSettings)
                {
                    var curSetting = setting as BaseSettings;
                    bool listChanged = true;

                    for (int i = 0; i < this.serializableList.Count; i++)
                    {
                        var tmpSetting = this.serializableList[i] as BaseSettings;
                        if (this.serializableList[i].GetType() == setting.GetType() 
                            && tmpSetting != null 
                            && !string.IsNullOrEmpty(tmpSetting.UniqueIdentifier) 
                            && tmpSetting.UniqueIdentifier.Equals(curSetting.UniqueIdentifier)) 
                        {
                            this.serializableList[i] = setting;
                            listChanged = false;
                            break;
                        }
                    }
                    if(listChanged)
                    this.serializableList.Add(setting);
                }
            }
        }

        /// <summary>
        /// Publishes the first stored entry of the same runtime type whose identifier equals the
        /// request's or is the literal "None". List order decides which wins when both kinds are
        /// stored. If nothing matches, nothing is published.
        /// </summary>
        public void UpdateSettingRequestMethod(object setting)
        {
            try
            {
                if (setting != null)
                {
                    if (setting is BaseSettings)
                    {
                        var curSetting = setting as BaseSettings;

                        for (int i = 0; i < this.serializableList.Count; i++)
                        {
                            var tmpSetting = this.serializableList[i] as BaseSettings;
                            if (this.serializableList[i].GetType() == setting.GetType()
                                && tmpSetting != null
                                && !string.IsNullOrEmpty(tmpSetting.UniqueIdentifier))
                            {
                                if (tmpSetting.UniqueIdentifier.Equals(curSetting.UniqueIdentifier)
                                    || tmpSetting.UniqueIdentifier.Equals("None"))
                                {
                                    this.eventAggregator.GetEvent<UpdateSettings>()
                                    .Publish(this.serializableList[i]);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error UpdateSettingRequestMethod: " + ex.Message);
            }
        }

        public void SaveSettings()
        {
            try
            {
                // If the file exists but is locked, the save is skipped without an error. The
                // outer if governs only this check.
                if(File.Exists(this.SettingsFilePath))
                if (ControlUtilities.IsFileLocked(new FileInfo(this.SettingsFilePath)))
                        return;

                    // The serializer must be told each concrete runtime type in the list before it
                    // can write the object entries; each type is listed once.
                    List<Type> types = new List<Type>();
                foreach (var item in this.serializableList)
                {
                    Type curType = item.GetType();
                    if (!types.Contains(curType))
                    {
                        types.Add(curType);
                    }
                }
                XmlSerializer serializer = new XmlSerializer(this.serializableList.GetType(), types.ToArray());
                using (StreamWriter sw = File.CreateText(this.SettingsFilePath))
                {
                    serializer.Serialize(sw, this.serializableList);
                }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error serializing gui settings: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the file in two passes. The first pass knows no extra types, so entries of unknown
        /// types come back as XmlNode arrays. In each of these, a child named FullClassNameWithDll
        /// is resolved to a type with Type.GetType, and names that don't resolve are skipped. The
        /// second pass rereads the file with those types known, replaces serializableList and
        /// publishes it. Errors are logged, not thrown.
        /// </summary>
        public void DeserializeSettings(string path)
        {
            try
            {
                if (!String.IsNullOrEmpty(path))
                {
                    // Documents containing a DTD are rejected, and no external resources are
                    // resolved.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XmlSerializer getSetting = new XmlSerializer(serializableList.GetType());
                    TextReader tr = new StreamReader(path);
                    List<object> loadedList;
                    try
                    {
                        loadedList = getSetting.Deserialize(XmlReader.Create(tr, readerSettings)) as List<object>;
                    }
                    finally
                    {
                        tr.Close();
                    }

                    // A null first-pass result leaves the stored list untouched and publishes
                    // nothing.
                    if (loadedList != null)
                {
                    List<Type> types = new List<Type>();
                    foreach (var tmp in loadedList)
                    {
                        if (tmp != null && tmp is System.Xml.XmlNode[])
                        {
                                    var  lineItem = tmp as System.Xml.XmlNode[];
                            for (int i = 0; i < lineItem.Length; i++)
                            {
                                if (lineItem[i].Name != null && lineItem[i].Name == "FullClassNameWithDll" && lineItem[i].InnerText != null)
                                {
                                    Type type = Type.GetType(lineItem[i].InnerText);
                                    if (type != null)
                                    {
                                        types.Add(type);
                                    }
                                }
                            }
                        }
                    }
                    tr.Close();

                    XmlSerializer serializer = new XmlSerializer(serializableList.GetType(), types.ToArray());
                    StreamReader sr = new StreamReader(path);

                    serializableList.Clear();
                    try
                    {
                        serializableList = serializer.Deserialize(XmlReader.Create(sr, readerSettings)) as List<object>;
                    }
                    finally
                    {
                        sr.Close();
                    }

                    this.eventAggregator.GetEvent<UpdateSettings>().Publish(serializableList);
                }
            }
            }
            catch (Exception ex)
            {
                this.logger.SaveOnLogfile("Error deserializing gui settings: " + ex.Message);
            }
        }
    }
}
