// Stand-in for the command-definition library: the results and the object model of a loaded
// definition. See XmlItemManager for the file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using NationalInstruments.SystemApi;

namespace NationalInstruments.Internal.Uixml
{
    public enum XmlLoadResult
    {
        Success,
        /// <summary>Two entries share an ID; what loaded is still used.</summary>
        Error_DuplicateIDInDefinition,
        /// <summary>A missing or malformed file.</summary>
        Error_Unknown,
        /// <summary>The file carries a DTD.</summary>
        Error_XmlDisallowed
    }

    public static class UixmlStringLibrary
    {
        public static string PropertyUnknown
        {
            get { return "Unknown"; }
        }
    }

    public class ItemDefinition
    {
        public ItemDefinition(IList<CommandDefinition> topLevelCommands)
        {
            TopLevelCommands = topLevelCommands;
        }

        public IList<CommandDefinition> TopLevelCommands { get; private set; }
    }

    public class CommandDefinition
    {
        public string ID { get; set; }
        public string Caption { get; set; }
        public CommandAction Action { get; set; }
        public bool RunAsDefault { get; set; }
        public int Weight { get; set; }
    }

    public abstract class CommandAction
    {
        /// <summary>
        /// Replaces each {TagName} naming an AttributeTag by the device's value for it (empty when
        /// the device has none).
        /// </summary>
        protected static string Fill(string template, PropertyBag bag)
        {
            return Regex.Replace(template ?? string.Empty, @"\{([A-Za-z]\w*)\}", match =>
            {
                AttributeTag tag;
                return Enum.TryParse(match.Groups[1].Value, out tag)
                    ? Convert.ToString(bag[tag], CultureInfo.InvariantCulture)
                    : match.Value;
            });
        }
    }

    public class LaunchAction : CommandAction
    {
        private readonly string _arguments;

        public LaunchAction(string path, string arguments)
        {
            Path = path;
            _arguments = arguments;
        }

        public string Path { get; private set; }

        public string GetArguments(PropertyBag bag)
        {
            return Fill(_arguments, bag);
        }
    }

    public class BrowseAction : CommandAction
    {
        private readonly string _url;

        public BrowseAction(string url)
        {
            _url = url;
        }

        public string GetUrl(PropertyBag bag)
        {
            return Fill(_url, bag);
        }
    }
}
