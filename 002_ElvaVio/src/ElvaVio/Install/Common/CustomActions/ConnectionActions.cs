/*
 * Reads connection definitions from XML config files and turns them into temporary rows in the
 * Registry table for the rest of the install session. Each ProcessConnectionConfig row names a
 * config file, a registry key, a component, and lists of required and optional element names.
 * GetConnectionDefinitions parses the file into ConnectionDefinition objects holding name/value
 * pairs. ProcessConnectionConfig then adds one registry row per pair, under a subkey named after
 * the connection. A missing file, unreadable XML or a wrong root element stops the action with
 * Failure.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class ConnectionActions
    {
        /// <summary>
        /// Processes every row of ProcessConnectionConfig in turn. valuesFound is shared across all
        /// rows, so the action fails when no connection in any row produced a value, and also when
        /// the table is empty. A failing row returns at once, and rows already inserted stay in
        /// place for the session.
        /// </summary>
        [CustomAction]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult ProcessConnectionConfig(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting {0} action...", nameof(ProcessConnectionConfig));

            return Utility.TryCustomAction(session, () =>
            {
                bool valuesFound = false;
                using (View view = session.Database.OpenView(@"select `ConfigPath`, `RegistryKeyPath`, `ComponentName`, `RequiredValueNames`, `OptionalValueNames` from `ProcessConnectionConfig`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open a view for the ProcessConnectionConfig table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    for (Record record = view.Fetch(); record != null; record = view.Fetch())
                    {
                        // session.Format resolves bracketed property references such as
                        // [INSTALLFOLDER] in the path before the path is checked.
                        string filePath = session.Format(record.GetString(1));
                        
                        if (!File.Exists(filePath))
                        {
                            session.Log("The specified config file path is not valid. Path: {0}", filePath);
                            return ActionResult.Failure;
                        }

                        string requiredValueNames = record.GetString(4); // optional i.e. empty string
                        string optionalValueNames = record.GetString(5); // optional

                        string registryKeyPath = record.GetString(2); // optional i.e. can be empty string when no connection entries are required to be placed in the registry

                        IEnumerable<ConnectionDefinition> connections = GetConnectionDefinitions(filePath, requiredValueNames, optionalValueNames, registryKeyPath, session);
                        // GetConnectionDefinitions returns null only for unreadable XML or a wrong
                        // root element. A file with no usable connections gives an empty list, and
                        // that case is caught later through valuesFound.
                        if (connections == null)
                        {
                            session.Log("No valid connections were found in the specified config file: " + filePath);
                            return ActionResult.Failure;
                        }

                        string component = record.GetString(3);
                        using (View registryView = session.Database.OpenView(@"select * from `Registry`"))
                        { 
                            foreach (ConnectionDefinition connection in connections)
                            {
                                // Valid values could come from required values OR optional values, so atleast one value needs to exist
                                if (connection.Values.Count > 0)
                                {
                                    valuesFound = true;
                                }

                                // Path.Combine joins with a backslash on Windows, so a key path of
                                // Software\App and a connection named default give
                                // Software\App\default. With an empty key path the subkey is just
                                // the connection name.
                                string keyPath = Path.Combine(registryKeyPath, connection.Name);
                                foreach (KeyValuePair<string, string> value in connection.Values)
                                {
                                    // The Registry row columns are, in order: a new 32-hex-digit
                                    // key from Guid format N; Root -1, which Windows Installer
                                    // maps to HKCU for a per-user install and HKLM for a
                                    // per-machine one; Key; Name; Value; and Component.
                                    // InsertTemporary keeps the row only for this session and does
                                    // not save it into the package.
                                    using (Record registryRecord = new Record(new object[] { Guid.NewGuid().ToString("N"), -1, keyPath, value.Key, value.Value, component }))
                                    {
                                        registryView.Modify(ViewModifyMode.InsertTemporary, registryRecord);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!valuesFound)
                {
                    session.Log("No valid connections were found in the specified config file.");
                    return ActionResult.Failure;
                }

                return ActionResult.Success;
            });
        }

        /// <summary>
        /// Returns null for an XmlException or for a root element not named connections. Otherwise
        /// it returns one ConnectionDefinition for each connection child that has every required
        /// value. Both name lists are comma separated. An entry of the form old=new reads the child
        /// element old but stores its text under new; for example, server=Host stores the server
        /// element's text as Host.
        /// </summary>
        private static IEnumerable<ConnectionDefinition> GetConnectionDefinitions(string filePath, string requiredValueNames, string optionalValueNames, string registryKey, Session session)
        {
            XDocument configDocument;
            List<ConnectionDefinition> connections = new List<ConnectionDefinition>();

            // Parse the config file for values with the legacy names listed in requiredValueNames
            string[] valueNames = requiredValueNames?.Split(',') ?? new string[] { };
            string[] optionalValueNamesStrings = optionalValueNames?.Split(',') ?? new string[] { };

            // Only XmlException is handled here. I/O errors from Load pass up to TryCustomAction
            // and end as Failure.
            try
            {
                configDocument = XDocument.Load(filePath);
            }
            catch (XmlException ex)
            {
                session.Log("An error occurred while reading the config file \"{0}\". Details: {1}", filePath, ex.Message);
                return null;
            }
            
            if (string.CompareOrdinal(configDocument.Root.Name.LocalName, "connections") != 0)
            {
                session.Log("Config file root element is incorrect.");
                return null;
            }

            int connectionCount = 0;
            session.Log("Required Value Names: " + string.Join(", ", requiredValueNames));
            session.Log("Optional Value Names: " + string.Join(", ", optionalValueNames));
            session.Log("Registry Key Path: {0}", registryKey);

            foreach (XElement connection in configDocument.Root.Elements("connection"))
            {
                string name = connection.Attribute("name")?.Value;
                // connectionCount counts every connection element, named or not. An unnamed first
                // element is therefore called default, and an unnamed third element is called
                // connection3 even if the second element had a name.
                ++connectionCount;
                
                if (string.IsNullOrEmpty(name))
                {
                    name = connectionCount == 1 ? "default" : "connection" + connectionCount.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                ConnectionDefinition connectionItem = new ConnectionDefinition(name);
                session.Log("Attempting to use the \"{0}\" connection", name);
                
                foreach (string valueName in valueNames)
                {
                    if (string.IsNullOrWhiteSpace(valueName))
                    {
                        continue;
                    }

                    string[] nameTokens = valueName.Split('=');

                    // SingleOrDefault throws when a connection has two child elements with the
                    // same name, which ends the whole action with Failure through TryCustomAction.
                    XElement element = connection.Elements(nameTokens[0]).SingleOrDefault();
                    string newValueName = nameTokens.Length == 2 ? nameTokens[1] : nameTokens[0];

                    if (string.IsNullOrWhiteSpace(element?.Value))
                    {
                        session.Log("Required element \"{0}\" for connection \"{1}\" was not found, or its value is null, empty or whitespace.", newValueName, name);
                        // break stops reading required values, so this connection ends up with too
                        // few values and is dropped.
                        break;
                    }

                    session.Log("Adding required element \"{0}\" with value \"{1}\" for connection \"{2}\".", newValueName, element.Value, name);
                    // Dictionary.Add throws on a repeated key, so two entries that map to the same
                    // new name, whether required or optional, also end the action with Failure.
                    connectionItem.Values.Add(newValueName, element.Value);
                }

                // A connection missing a required value is dropped before optional values are read.
                if (connectionItem.Values.Count < valueNames.Count(valueName => !string.IsNullOrWhiteSpace(valueName)))
                {
                    continue;
                }

                foreach (string optionalValueName in optionalValueNamesStrings)
                {
                    if (string.IsNullOrWhiteSpace(optionalValueName))
                    {
                        continue;
                    }

                    string[] optionalNameSegments = optionalValueName.Split('=');

                    XElement element = connection.Elements(optionalNameSegments[0]).SingleOrDefault();
                    string newOptionalValueName = optionalNameSegments.Length == 2 ? optionalNameSegments[1] : optionalNameSegments[0];

                    // Unlike a required value, an optional element that exists but is empty or
                    // whitespace is still added with that text.
                    if (element is null || element.Value is null)
                    {
                        session.Log("Optional element \"{0}\" for connection \"{1}\" was not found, or its value is null, empty or whitespace.", newOptionalValueName, name);
                        continue;
                    }

                    session.Log("Adding optional element \"{0}\" with value \"{1}\" for connection \"{2}\".", newOptionalValueName, element.Value, name);
                    connectionItem.Values.Add(newOptionalValueName, element.Value);
                }

                connections.Add(connectionItem);
            }

            return connections;
        }

        /// <summary>
        /// Name becomes the registry subkey, and each entry in Values becomes one registry value
        /// under it. Keys compare case-sensitively with the default dictionary comparer.
        /// </summary>
        private class ConnectionDefinition
        {
            public string Name { get; }
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public ConnectionDefinition(string name) => Name = name;
        }
    }
}
