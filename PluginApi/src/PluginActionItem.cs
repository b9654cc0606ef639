/*
 * Pairs an action name with a parameter string. The pair is built either from the two parts or by
 * splitting one combined string with CombinedString, and ToString joins the parts back through
 * CombinedString.GetString.
 */
using System;

namespace Zalbevan
{
    public class PluginActionItem
    {
        private readonly String _name;
        private readonly String _parameter;

        #region Public properties
        public String Name { get => _name; }
        public String Parameter { get => _parameter; }
        #endregion

        public PluginActionItem(String name, String parameter)
        {
            _name = name;
            _parameter = parameter;
        }

        public PluginActionItem(String nameAndParameter)
        {
            CombinedString strings = new CombinedString(nameAndParameter);
            _name = strings.String1;
            _parameter = strings.String2;
        }

        public override String ToString() => CombinedString.GetString(this.Name, this.Parameter);
    }
}
