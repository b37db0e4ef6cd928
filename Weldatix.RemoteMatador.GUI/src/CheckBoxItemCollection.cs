using System;
using System.Collections.Generic;
using System.Text;

using Weldatix.RemoteMatador.GUI.Multilanguage;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Collection of objects to display inside a combobox.
    /// </summary>
    public class CheckBoxItemCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Every change below invalidates this box so it repaints; the collection never checks it
        /// for null.
        /// </summary>
        private ComboBox cb;
        /// <summary>
        /// A new collection of objects for the specified combobox
        /// </summary>
        /// <param name="cb">Combobox that will use this collection</param>
        public CheckBoxItemCollection(ComboBox cb)
        {
            this.cb = cb;
        }
        /// <summary>
        /// Retrieve an item through its index
        /// </summary>
        /// <param name="idx">Index of the item</param>
        /// <returns></returns>
        public object this[int idx]
        {
            get { return this.List[idx]; }
        }
        /// <summary>
        /// Remove all the items from the collection
        /// </summary>
        public void Clear()
        {
            base.List.Clear();
            // Reset to -1 because no item is left to select; a stale index would point past the
            // empty list.
            cb.selectedIndex = -1;
            cb.Invalidate();
        }
        /// <summary>
        /// Create a new item and add it to the collection
        /// </summary>
        /// <param name="text">Displayed text</param>
        /// <param name="obj">Object</param>
        public void Add(string text, object obj, bool translate = true)
        {
            Add(new ComboBoxItem(text, obj, translate));
        }
        public void Add(string text, bool translate = true)
        {
            // Only the displayed string is translated and stored, so the list holds the translated
            // text, not the key.
            if (translate)
                base.List.Add(CultureManager.Main.GetString(text));
            else
                List.Add(text);
            cb.Invalidate();
        }
        /// <summary>
        /// Add the item to the collection
        /// </summary>
        /// <param name="obj"></param>
        public void Add(object obj)
        {
            base.List.Add(obj);
            cb.Invalidate();
        }
        /// <summary>
        /// Remove the given item from the collection
        /// </summary>
        /// <param name="obj"></param>
        public void Remove(object obj)
        {
            base.List.Remove(obj);
            // Compared by reference after removal, so the selection is cleared only when this
            // exact object was the chosen one.
            if (cb.SelectedItem == obj)
                cb.selectedIndex = -1;
            cb.Invalidate();
        }

        public void AddRange(System.Collections.ICollection coll, bool translate = false)
        {
            // Translation stores the string from each item's ToString, so the original objects are
            // dropped; a null item throws.
            if (translate)
                foreach (object o in coll)
                    base.List.Add(CultureManager.Main.GetString(o.ToString()));
            else
                foreach (object o in coll)
                    base.List.Add(o);
            cb.Invalidate();
        }
    }
}
