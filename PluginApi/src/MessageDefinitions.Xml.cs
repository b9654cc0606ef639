namespace Zalbevan
{
    using System;

    /// <summary>
    /// Element, attribute and value names of the plugin definition XML that MessageDefinitions reads
    /// and PluginActionsVerifier checks (through PluginXml, which takes its names from here):
    /// <code>
    /// &lt;info sdkVersion build buildDate revision info date /&gt;
    /// &lt;actions&gt;&lt;action name&gt;&lt;button name displayName resource enabled deviceType command id /&gt;
    ///     &lt;encoder ... displayNameReset /&gt;&lt;doubleAction name displayName displayNameReset resource enabled deviceType
    ///     command commandToggle commandOn commandOff id idToggle idOn idOff /&gt;&lt;/action&gt;&lt;/actions&gt;
    /// &lt;aliases&gt;&lt;alias name controls /&gt;&lt;/aliases&gt;
    /// &lt;layouts&gt;&lt;layout name baseLayout&gt;&lt;button name displayName controls secondaryControls /&gt;&lt;encoder .../&gt;&lt;/layout&gt;&lt;/layouts&gt;
    /// &lt;modes&gt;&lt;mode name default layout resource osPath platform="windows|macos"&gt;[sub-modes]&lt;/mode&gt;&lt;/modes&gt;
    /// </code>
    /// </summary>
    internal partial class MessageDefinitions
    {
        // Plugin info

        public const String XmlPluginInfo = "info";
        public const String XmlAttributeSdkVersion = "sdkVersion";
        public const String XmlAttributeBuild = "build";
        public const String XmlAttributeBuildDate = "buildDate";
        public const String XmlAttributeRevision = "revision";
        public const String XmlAttributeInfo = "info";
        public const String XmlAttributeDate = "date";

        // Actions

        public const String XmlPluginActionsNode = "actions";
        public const String XmlPluginActionNode = "action";
        public const String XmlPluginDoubleActionNode = "doubleAction";

        /// <summary>The action node's name, which its actions take as their type (the same attribute as XmlAttributeName).</summary>
        public const String XmlAttributeActionType = "name";
        public const String XmlAttributeName = "name";
        public const String XmlAttributeDisplayName = "displayName";
        public const String XmlAttributeDisplayNameReset = "displayNameReset";
        public const String XmlAttributeResource = "resource";
        public const String XmlAttributeEnabled = "enabled";
        public const String XmlAttributeDeviceType = "deviceType";
        public const String XmlAttributeCommand = "command";
        public const String XmlAttributeCommandToggle = "commandToggle";
        public const String XmlAttributeCommandOn = "commandOn";
        public const String XmlAttributeCommandOff = "commandOff";
        public const String XmlAttributeId = "id";
        public const String XmlAttributeIdToggle = "idToggle";
        public const String XmlAttributeIdOn = "idOn";
        public const String XmlAttributeIdOff = "idOff";

        // Aliases: an alias names a list of device controls.

        public const String XmlPluginAliasesActionsNode = "aliases";
        public const String XmlPluginActionAliasNode = "alias";
        public const String XmlAttributeAliasFrom = "name";
        public const String XmlAttributeAliasTo = "controls";

        // Layouts

        public const String XmlPluginLayoutNode = "layouts";
        public const String XmlPluginLayoutItemNode = "layout";
        public const String XmlPluginLayoutItemButton = "button";
        public const String XmlPluginLayoutItemEncoder = "encoder";
        public const String XmlAttributeBaseLayout = "baseLayout";

        /// <summary>The device controls of a layout item.</summary>
        public const String XmlAttributeLabel = "controls";

        /// <summary>The secondary device controls of a layout item.</summary>
        public const String XmlAttributeText = "secondaryControls";

        // Modes

        public const String XmlPluginModesNode = "modes";
        public const String XmlPluginModeNode = "mode";
        public const String XmlAttributeModeName = "name";
        public const String XmlAttributeModeDefault = "default";
        public const String XmlAttributeModeLayout = "layout";
        public const String XmlAttributeModeResource = "resource";
        public const String XmlAttributeModeOsPath = "osPath";
        public const String XmlAttributeModeSelector = "platform";
        public const String XmlOsSelectorWindows = "windows";
        public const String XmlOsSelectorMacintosh = "macos";
    }
}
