/*
 * Tags a widget class with its WidgetType so the type can be looked up from the class.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class WidgetTypeAttribute : Attribute
    {
        /// <summary>
        /// Looks only at attributes declared directly on the given type, not inherited ones, and
        /// returns the first match, or null when the type carries none.
        /// </summary>
        public static WidgetTypeAttribute GetAttribute(Type typeToSearchIn)
        {
            object[] attribs = typeToSearchIn.GetCustomAttributes(typeof(WidgetTypeAttribute), false);
            if (attribs.Length > 0)
            {
                foreach (object attrib in attribs)
                {
                    if (attrib is WidgetTypeAttribute)
                        return (WidgetTypeAttribute)attrib;
                }
            }
            return null;
        }

        private WidgetType _type;

        public WidgetTypeAttribute(WidgetType type)
        {
            _type = type;
        }

        public WidgetType WidgetType
        {
            get
            {
                return _type;
            }
        }
    }
}
