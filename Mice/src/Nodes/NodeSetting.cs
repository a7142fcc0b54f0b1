/*
 * Describes one node setting: its names, category and help text, its type and default, its current
 * value, and which categories it shows or hides depending on that value. Value falls back to
 * DefaultValue while nothing has been stored, and can clamp numbers to MinValue and MaxValue.
 * LinkCategory records links from values to categories. ProcessCategoriesFilter sorts those
 * categories into show and hide lists for NodeSettings to apply.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace Mice.Nodes
{
    class NodeSetting
    {
        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        public string Category { get; private set; }

        public Dictionary<object, List<string>> CategoriesFilter { get; private set; }

        public bool IsBrowsable { get; private set; }

        public bool IsReadOnly { get; private set; }

        public bool IsValueType { get; private set; }

        public bool IsInput { get; private set; }

        public bool Clamp { get; private set; }

        public double MinValue = double.MinValue;

        public double MaxValue = double.MaxValue;

        public object DefaultValue { get; private set; }

        private object val;
        /// <summary>
        /// With Clamp set on a value-type setting, the value is unboxed as double. With MinValue 0
        /// and MaxValue 10, an input of 15 is stored as 10 and −3 as 0, the bound replacing the
        /// input as a double.
        /// </summary>
        public object Value
        {
            get
            {
                if (val != null)
                    return val;
                else
                    return DefaultValue;
            }

            set
            {
                if(Clamp && IsValueType)
                {
                    double v = (double)value;

                    if (v > MinValue && v < MaxValue)
                        val = value;
                    else if (v < MinValue)
                        val = MinValue;
                    else
                        val = MaxValue;


                }
                else
                    val = value;
            }
        }

        private Type type;
        /// <summary>
        /// For a value type, a missing default is filled with the type's zero value, such as 0 or
        /// false, and IsValueType is set only in that case.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set
            {
                type = value;
                if (type.IsValueType)
                {
                    if (DefaultValue == null)
                    {
                        IsValueType = true;
                        DefaultValue = Activator.CreateInstance(value);
                    }
                }
            }
        }

        public NodeSetting(string name, string displayName, string category, string description, bool isBrowsable, bool isReadOnly, Type type, object defaultValue)
        {
            Name = name;
            DisplayName = displayName;
            Category = category;
            Description = description;
            IsBrowsable = isBrowsable;
            IsReadOnly = isReadOnly;
            IsInput = false;
            // Type is assigned before DefaultValue so its setter sees no default yet. It then sets
            // IsValueType and a zero default, which the next line replaces with the given default.
            Type = type;
            DefaultValue = defaultValue;
            CategoriesFilter = new Dictionary<object, List<string>>();
        }

        /// <summary>
        /// Non-primitive values are copied through ICloneable so the copy does not share a mutable
        /// object; their type must implement ICloneable or the cast throws InvalidCastException.
        /// The filter lists are added by reference and stay shared between both settings.
        /// </summary>
        public NodeSetting Clone()
        {
            NodeSetting setting = new NodeSetting(Name, DisplayName, Category, Description, IsBrowsable, IsReadOnly, Type, DefaultValue);
            setting.Value = Value;

            if (!setting.Type.IsPrimitive)
            {
                if (setting.Value == Value)
                {
                    ICloneable cloneable = (ICloneable)Value;
                    setting.Value = cloneable.Clone();
                }
            }

            foreach (var item in CategoriesFilter)
            {
                setting.CategoriesFilter.Add(item.Key, item.Value);
            }

            return setting;
        }


        /// <summary>
        /// Read-only settings are left out of both written forms.
        /// </summary>
        public void WriteDescription(XmlWriter writer)
        {
            if (IsReadOnly == false)
            {
                writer.WriteStartElement("Setting");
                writer.WriteAttributeString("Name", Name);
                writer.WriteAttributeString("DisplayName", DisplayName);
                writer.WriteAttributeString("Type", Type.ToString());
                writer.WriteAttributeString("Description", Description.ToString());
                writer.WriteEndElement();
            }
        }

        public void Write(XmlWriter writer)
        {

            if (IsReadOnly == false)
            {
                writer.WriteStartElement("SN");
                writer.WriteAttributeString("N", Name.ToString());
                if (Value != null)
                {
                    // A string setting marked as input is written with an empty value.
                    if (IsInput)
                    {
                        if (Type == typeof(string))
                            writer.WriteAttributeString("V", "");
                        else
                            writer.WriteAttributeString("V", Value.ToString());
                    }
                    else
                    {
                        writer.WriteAttributeString("V", Value.ToString());
                    }
                }
                else
                {
                    writer.WriteAttributeString("V", "");
                }

                if (IsInput)
                    writer.WriteAttributeString("I", "1");

                writer.WriteEndElement();
            }
        }

        internal void Hide()
        {
            IsBrowsable = false;
        }

        internal void Show()
        {
            IsBrowsable = true;
        }

        /// <summary>
        /// Several categories can be linked to one value; the first link for a value creates its
        /// list.
        /// </summary>
        internal void LinkCategory(object value, string category)
        {
            if (!CategoriesFilter.ContainsKey(value))
            {
                CategoriesFilter.Add(value, new List<string>());
            }

            CategoriesFilter[value].Add(category);
        }

        /// <summary>
        /// Each linked value is compared with the current Value, or for a StringList with its
        /// selected entry. For example, links A → "Advanced" and B → "Basic" with value A add
        /// "Advanced" to showList and "Basic" to hideList.
        /// </summary>
        internal void ProcessCategoriesFilter(List<string> showList, List<string> hideList)
        {
            foreach (var item in CategoriesFilter)
            {
                bool foundCategory = Value.Equals(item.Key);

                if(Type == typeof(StringList))
                {
                    StringList sl = (Value as StringList);
                    foundCategory = item.Key.Equals(sl.SelectedValue);
                }

                if (foundCategory)
                {
                    showList.AddRange(item.Value);
                }
                else
                {
                    hideList.AddRange(item.Value);
                }
            }
        }
    }


}
