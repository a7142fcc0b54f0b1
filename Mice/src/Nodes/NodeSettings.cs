/*
 * Keeps a node's settings by name and exposes them to a property grid as if they were properties.
 * The custom TypeConverter lists one descriptor per setting and drops any that are not browsable,
 * so hiding a setting removes it from the grid. Writing through the indexer checks the type,
 * stores the value, recomputes which categories are visible through UpdateCategories and then
 * raises SettingChanged. CategoriesChanged is raised only when that recomputation changed
 * visibility. SetFromString and SetFromSetting replace values without these steps.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    [TypeConverter(typeof(NodeSettingsConverter))]
    class NodeSettings
    {
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler<SettingChangedEventArgs> CategoriesChanged;

        bool Initialized;

        private class NodeSettingsConverter : ExpandableObjectConverter
        {
            /// <summary>
            /// Merges the ordinary properties with one descriptor per setting and keeps only the
            /// browsable ones; Count is marked Browsable(false) and so stays out.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                var baseProps = base.GetProperties(context, value, attributes);
                var customProps = (value as NodeSettings)?.Properties;
                var all = new PropertyDescriptor[baseProps.Count + (customProps == null ? 0 : customProps.Count)];
                baseProps.CopyTo(all, 0);
                if (customProps != null)
                {
                    int index = baseProps.Count;
                    foreach (var prop in customProps)
                    {
                        all[index++] = new CustomPropertyDescriptor(prop);
                    }
                }

                List<PropertyDescriptor> browseableProductlist = new List<PropertyDescriptor>();

                foreach (var p in all)
                {
                    if (p.IsBrowsable)
                    {
                        browseableProductlist.Add(p);
                    }
                }

                return new PropertyDescriptorCollection(browseableProductlist.ToArray());
            }
        }
        /// <summary>
        /// Bridges a NodeSetting to the component model, reading and writing its value through the
        /// NodeSettings indexer of the component passed in.
        /// </summary>
        private class CustomPropertyDescriptor : PropertyDescriptor
        {
            private NodeSetting prop;

            public CustomPropertyDescriptor(NodeSetting prop) : base(prop.Name, null)
            {
                this.prop = prop;
            }

            public override string Category
            {
                get { return prop.Category; }
            }

            public override string Description
            {
                get { return prop.Description; }
            }

            public override string Name
            {
                get
                {
                    return prop.Name;
                }
            }

            public override string DisplayName
            {
                get { return prop.DisplayName; }
            }

            /// <summary>
            /// Because Value falls back to the default, this is false only when both the stored
            /// value and the default are null.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return ((NodeSettings)component)[prop.Name] != null;
            }

            /// <summary>
            /// Assigning null through the indexer is ignored, so a reset leaves the current value
            /// in place.
            /// </summary>
            public override void ResetValue(object component)
            {
                ((NodeSettings)component)[prop.Name] = null;
            }

            public override bool IsReadOnly
            {
                get { return prop.IsReadOnly; }
            }

            public override bool IsBrowsable
            {
                get { return prop.IsBrowsable; }
            }

            public override Type PropertyType
            {
                get
                { return prop.Type; }
            }

            public override bool CanResetValue(object component)
            {
                return true;
            }

            public override Type ComponentType
            {
                get { return typeof(NodeSettings); }
            }

            public override void SetValue(object component, object value)
            {

                ((NodeSettings)component)[prop.Name] = value;
            }

            public override object GetValue(object component)
            {


                // Falls back to the setting's default when the stored value is null.
                return ((NodeSettings)component)[prop.Name] ?? prop.DefaultValue;
            }
        }
        /// <summary>
        /// Returns a new list on each call, so callers cannot add settings through it.
        /// </summary>
        List<NodeSetting> Properties
        {
            get { return properties.Values.ToList(); }
        }
        Dictionary<string, NodeSetting> properties = new Dictionary<string, NodeSetting>();

        /// <summary>
        /// Unknown names make the dictionary throw KeyNotFoundException, both when reading and when
        /// writing.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return properties[name].Value;
            }
            set
            {
                // Null is ignored: no change, no category update and no event.
                if (value == null)
                    return;

                Type type = value.GetType();
                if (type == properties[name].Type)
                {
                    properties[name].Value = value;
                }
                else if (type.IsValueType && properties[name].Type.IsValueType)
                {
                    // Reached when the types differ but both are value types, for example an int
                    // given to a double setting; the value is stored as given.
                    properties[name].Value = value;
                }
                else
                {
                    throw new Exception("Error, setting '" + name + "' is not of type '" + value.GetType().ToString() + "'");
                }

                UpdateCategories(name);

                if (SettingChanged != null)
                    SettingChanged.Invoke(this, new SettingChangedEventArgs(properties[name]));

            }

        }

        [Browsable(false)]
        public int Count
        {
            get
            {
                return properties.Count;
            }
        }

        /// <summary>
        /// Starting from the changed setting, its linked categories go to showList or hideList. The
        /// loop then spreads this: a setting whose own category is hidden hides every category it
        /// links, and a setting whose category is shown adds its own links. After each newly
        /// processed setting the scan restarts because the lists have grown. Each setting is
        /// processed at most once, so the loop ends when a full pass finds nothing new.
        /// </summary>
        public void UpdateCategories(string name)
        {
            List<string> showList = new List<string>();
            List<string> hideList = new List<string>();

            properties[name].ProcessCategoriesFilter(showList, hideList);

            bool done = false;
            List<NodeSetting> setToDone = new List<NodeSetting>() { properties[name] };

            while (done == false)
            {
                done = true;

                foreach (NodeSetting set in properties.Values)
                {
                    if (setToDone.Contains(set) == false)
                    {
                        if (hideList.Contains(set.Category))
                        {
                            foreach (List<string> list in set.CategoriesFilter.Values)
                            {
                                hideList.AddRange(list);
                            }
                            setToDone.Add(set);
                            done = false;
                            break;
                        }
                        else if (showList.Contains(set.Category))
                        {
                            set.ProcessCategoriesFilter(showList, hideList);
                            setToDone.Add(set);
                            done = false;
                            break;
                        }
                    }
                }
            }

            showList = showList.Distinct().ToList();
            hideList = hideList.Distinct().ToList();

            // Hiding runs before showing, so a category found in both lists ends up shown.
            bool hide = HideCategories(hideList);
            bool show = ShowCategories(showList);

            if (hide || show)
                if (CategoriesChanged != null)
                    CategoriesChanged.Invoke(this, new SettingChangedEventArgs(properties[name]));
        }

        /// <summary>
        /// Returns true if at least one setting changed from visible to hidden.
        /// </summary>
        public bool HideCategories(List<string> categories)
        {
            bool success = false;
            foreach (NodeSetting set in properties.Values)
            {
                if (categories.Contains(set.Category) && set.IsBrowsable == true)
                {
                    set.Hide();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Returns true if at least one hidden setting was made visible.
        /// </summary>
        public bool ShowCategories(List<string> categories)
        {
            bool success = false;
            foreach (NodeSetting set in properties.Values)
            {
                if (categories.Contains(set.Category) && set.IsBrowsable == false)
                {
                    set.Show();
                    success = true;
                }
            }
            return success;
        }

        public List<NodeSetting> GetProperties()
        {
            return Properties;
        }

        public void Clear()
        {
            properties.Clear();
        }

        /// <summary>
        /// Only existing names are accepted; the stored setting becomes a clone, not the given
        /// instance.
        /// </summary>
        public void SetFromSetting(NodeSetting setting)
        {
            if (properties.ContainsKey(setting.Name))
                properties[setting.Name] = setting.Clone();
            else
                throw new Exception("Unknown setting: " + setting.Name);
        }

        /// <summary>
        /// Unknown names are ignored silently. The text is parsed by the type's TypeConverter,
        /// while a StringList keeps its object and only its selected entry changes.
        /// </summary>
        public void SetFromString(string name, string value)
        {
            if (properties.ContainsKey(name))
            {
                if (properties[name].Type != typeof(StringList))
                {
                    // use reflection to get a converter for the type specified
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(
                        properties[name].Type);

                    properties[name].Value = converter.ConvertFrom(value);
                }
                else
                {
                    (properties[name].Value as StringList).SelectedValue = value;
                }
            }
        }

        /// <summary>
        /// Stores a clone, so later changes to the passed object are not seen; a duplicate name
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void AddSetting(NodeSetting property)
        {
            properties.Add(property.Name, property.Clone());
        }

        /// <summary>
        /// The name is trimmed before the duplicate check, so "Gain " and "Gain" collide. The
        /// returned object is the stored one, so callers can link categories on it directly.
        /// </summary>
        public NodeSetting AddSetting<T>(string name, object defaultValue, string displayName, 
            string category, string description, bool isBrowsable, bool isReadonly)
        {
            name = name.Trim();

            if (!properties.ContainsKey(name))
            {
                NodeSetting setting = new NodeSetting(name, displayName, category, 
                    description, isBrowsable, isReadonly, typeof(T), defaultValue);

                properties.Add(name, setting);
                return setting;
            }
            else
                throw new Exception("Error when adding setting, there is already a setting named '" + name + "'");
        }

        /// <summary>
        /// Same as the generic overload, but with the type given at run time, and nothing is
        /// returned.
        /// </summary>
        public void AddSetting(string name, object defaultValue, string displayName, 
            string category, string description, bool isBrowsable, bool isReadonly, Type type)
        {
            name = name.Trim();

            if (!properties.ContainsKey(name))
            {
                properties.Add(name, new NodeSetting(name, displayName, category, description, isBrowsable, isReadonly, type, defaultValue));
            }
            else
                throw new Exception("Error when adding setting, there is already a setting named '" + name + "'");
        }


    }
}
