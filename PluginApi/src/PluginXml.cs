namespace Zalbevan
{
    using System;

    /// <summary>
    /// Element and attribute names PluginActionsVerifier checks in the plugin definition XML. They are
    /// the names MessageDefinitions reads, so what passes the check is what gets read.
    /// </summary>
    internal static class PluginXml
    {
        // Actions: command (button), double action (an adjustment made of commands) and adjustment
        // (encoder) elements inside each action element.

        public const String ActionsElementName = MessageDefinitions.XmlPluginActionsNode;
        public const String ActionElementName = MessageDefinitions.XmlPluginActionNode;
        public const String CommandElementName = MessageDefinitions.XmlPluginLayoutItemButton;
        public const String CommandAdjustmentElementName = MessageDefinitions.XmlPluginDoubleActionNode;
        public const String AdjustmentValueElementName = MessageDefinitions.XmlPluginLayoutItemEncoder;

        /// <summary>Name of an action element, and of the actions and layout items inside.</summary>
        public const String CommandAttributeName = MessageDefinitions.XmlAttributeName;

        /// <summary>Marks a command as internal to the plugin ("true"/"false").</summary>
        public const String InternalCommandParametersAttribute = "internal";

        // Aliases

        public const String AliasesElementName = MessageDefinitions.XmlPluginActionAliasNode;
        public const String AliasAttributeName = MessageDefinitions.XmlAttributeAliasFrom;

        /// <summary>The device controls an alias stands for.</summary>
        public const String ModeAttributeName = MessageDefinitions.XmlAttributeAliasTo;

        // Layouts

        public const String LayoutNameAttributeName = MessageDefinitions.XmlAttributeName;
        public const String LayoutActionElementName = MessageDefinitions.XmlPluginLayoutItemButton;
        public const String LayoutAdjustmentElementName = MessageDefinitions.XmlPluginLayoutItemEncoder;

        /// <summary>Name of the items a tracked layout action shows.</summary>
        public const String ItemsFilterAttributeName = "items";

        // Modes

        public const String ModesElementName = MessageDefinitions.XmlPluginModesNode;
        public const String ModeElementName = MessageDefinitions.XmlPluginModeNode;
        public const String ModeNameAttributeName = MessageDefinitions.XmlAttributeModeName;

        /// <summary>The layout of a mode; the mode name when absent.</summary>
        public const String ModeAliasAttributeName = MessageDefinitions.XmlAttributeModeLayout;

        /// <summary>A mode that holds this element is internal and needs no layout.</summary>
        public const String ModeInformationElementName = "information";
    }
}
