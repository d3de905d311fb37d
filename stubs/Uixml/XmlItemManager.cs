// Stand-in for the command-definition library that other software installs definitions for.
// It reads two files from its folder, in a plain format of this project's own:
//   Bindings.xml         which devices get which definition, by their property values:
//     <Bindings>
//       <Binding ID="usb-demo" Definition="usb-demo-commands">
//         <Property Tag="ModelNumber" Value="12345" />
//       </Binding>
//     </Bindings>
//   SharedTemplates.xml  the definitions, each a list of commands with one action:
//     <Templates>
//       <Definition ID="usb-demo-commands">
//         <Command ID="demo.configure" Caption="Configure" RunAsDefault="true" Weight="10">
//           <Launch AppID="DemoApp" Arguments="/device {DriverItemName0}" />
//         </Command>
//         <Command ID="demo.documentation" Caption="Manual">
//           <Browse Url="https://example.com/manuals/{ModelName}" />
//         </Command>
//       </Definition>
//     </Templates>
// A device binds to the first binding whose Property values all equal its own; a binding without
// a Definition, or naming one that is not there, binds the device without commands. {TagName}
// stands for the device's value of that AttributeTag. Callbacks run on the calling thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.SystemApi;

namespace NationalInstruments.Internal.Uixml
{
    public class XmlItemManager
    {
        public const string BindingsFile = "Bindings.xml";
        public const string SharedTemplatesFile = "SharedTemplates.xml";

        private readonly FileSystemXmlRetrievalStrategy _retrievalStrategy;
        private readonly RegistryLaunchStrategy _launchStrategy;
        private List<XElement> _bindings = new List<XElement>();
        private List<XElement> _definitions = new List<XElement>();

        /// <param name="options">Unused here; the program passes null.</param>
        public XmlItemManager(object options, FileSystemXmlRetrievalStrategy retrievalStrategy, RegistryLaunchStrategy launchStrategy)
        {
            _retrievalStrategy = retrievalStrategy;
            _launchStrategy = launchStrategy;
        }

        public void BeginLoadBindings(Action<XmlLoadResult, object> callback, object state)
        {
            callback(LoadEntries(BindingsFile, "Binding", ref _bindings), state);
        }

        public void BeginLoadSharedTemplates(Action<XmlLoadResult, object> callback, object state)
        {
            callback(LoadEntries(SharedTemplatesFile, "Definition", ref _definitions), state);
        }

        /// <summary>
        /// Whether the device binds; hasCommands tells whether its binding gives it commands.
        /// </summary>
        public bool Bind(PropertyBag bag, out bool hasCommands)
        {
            var binding = FindBinding(bag);
            var definition = FindDefinition(binding);
            hasCommands = definition != null && definition.Elements("Command").Any();
            return binding != null;
        }

        /// <summary>
        /// Builds the device's definition. A launch command is left out unless the launch strategy
        /// finds a valid path for its app ID.
        /// </summary>
        public void BeginLoadItemDefinition(PropertyBag bag, Action<XmlLoadResult, ItemDefinition, object> callback, object state)
        {
            var definition = FindDefinition(FindBinding(bag));
            if (definition == null)
            {
                callback(XmlLoadResult.Error_Unknown, null, state);
                return;
            }
            var commands = new List<CommandDefinition>();
            try
            {
                foreach (var command in definition.Elements("Command"))
                {
                    var action = ReadAction(command);
                    if (action != null)
                    {
                        commands.Add(new CommandDefinition
                        {
                            ID = (string)command.Attribute("ID"),
                            Caption = (string)command.Attribute("Caption"),
                            Action = action,
                            RunAsDefault = (bool?)command.Attribute("RunAsDefault") ?? false,
                            Weight = (int?)command.Attribute("Weight") ?? 0
                        });
                    }
                }
            }
            catch (FormatException)
            {
                callback(XmlLoadResult.Error_Unknown, null, state);
                return;
            }
            var result = HasDuplicateIDs(definition.Elements("Command"))
                ? XmlLoadResult.Error_DuplicateIDInDefinition
                : XmlLoadResult.Success;
            callback(result, new ItemDefinition(commands), state);
        }

        private XmlLoadResult LoadEntries(string fileName, string entryName, ref List<XElement> entries)
        {
            XElement root;
            var result = _retrievalStrategy.Load(fileName, out root);
            if (result != XmlLoadResult.Success)
            {
                return result;
            }
            entries = root.Elements(entryName).ToList();
            return HasDuplicateIDs(entries) ? XmlLoadResult.Error_DuplicateIDInDefinition : XmlLoadResult.Success;
        }

        private static bool HasDuplicateIDs(IEnumerable<XElement> entries)
        {
            var ids = entries.Select(entry => (string)entry.Attribute("ID")).ToList();
            return ids.Distinct().Count() != ids.Count;
        }

        private XElement FindBinding(PropertyBag bag)
        {
            return _bindings.FirstOrDefault(binding => binding.Elements("Property").All(property =>
            {
                AttributeTag tag;
                return Enum.TryParse((string)property.Attribute("Tag"), out tag)
                    && Convert.ToString(bag[tag], CultureInfo.InvariantCulture) == (string)property.Attribute("Value");
            }));
        }

        /// <summary>
        /// The first definition with the binding's Definition ID, or null.
        /// </summary>
        private XElement FindDefinition(XElement binding)
        {
            var id = binding == null ? null : (string)binding.Attribute("Definition");
            return id == null ? null : _definitions.FirstOrDefault(definition => (string)definition.Attribute("ID") == id);
        }

        private CommandAction ReadAction(XElement command)
        {
            var launch = command.Element("Launch");
            if (launch != null)
            {
                var path = _launchStrategy.LookupAppParameter((string)launch.Attribute("AppID"), "Path");
                return _launchStrategy.IsValidPath(path) ? new LaunchAction(path, (string)launch.Attribute("Arguments")) : null;
            }
            var browse = command.Element("Browse");
            return browse == null ? null : new BrowseAction((string)browse.Attribute("Url"));
        }
    }
}
