/*
 * Holds one action assignment for a page slot: an action name and an optional parameter. The
 * constructor rewrites the parameter of deck-selection actions.
 */
namespace Zalbevan
{
    using System;

    public class PluginLayout2PageItem
    {
        private String actionName;
        private String actionParameter;

        public String ActionName
        {
            get => this.actionName;
            set => this.actionName = value;
        }

        public String ActionParameter
        {
            get => this.actionParameter;
            set => this.actionParameter = value;
        }

        public PluginLayout2PageItem(String actionName, String actionParameter)
        {
            this.ActionName = actionName;

            if (!(actionParameter is null))
            {
                var parameters = actionParameter.SplitCsv(',');

                // Only a UI_View_SelectDeck parameter with exactly three comma-separated fields is
                // rewritten, and its first field is dropped. For example, "x,deck,item" becomes
                // "deck_ChildItem_item". Any other parameter, including null, is stored as given.
                if (StringExtensions.EqualsNoCase(this.ActionName, @"UI_View_SelectDeck") && parameters?.Length == 3)
                {
                    this.ActionParameter = parameters[1] + "_ChildItem_" + parameters[2];
                    return;
                }
            }

            this.ActionParameter = actionParameter;
        }
    }
}
