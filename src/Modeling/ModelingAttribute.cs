using System;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Base class for all modeling attributes
	/// </summary>
    public abstract class ModelingAttribute : MemberAttribute, IComparable<ModelingAttribute>
    {
        string categoryString = string.Empty;
        int priority = 0;
        /// <summary>
        /// Get/set... the docs that say category is a read only property just sucks. If the field shall be read only then the property is also by all means useless...
        /// 
        /// Returns/defines the category of the attribute. This is useful to group the attributes in the aplication.
        /// </summary>
        public string Category
        {
            get { return categoryString; }
            // Stored lower-case so grouping by category ignores case; a null value throws.
            set { categoryString = value.ToLowerInvariant(); }
        }
        /// <summary>
        /// Returns/defines the priority of the attribute. Usefull when sorting etc.
        /// </summary>
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }
        /// <summary>
        /// Returns/defines the category path for display...:)
        /// </summary>
        public string[] CategoryPath
        {
            get
            {
                // Category "a.b.c" gives {"a", "b", "c"}.
                return categoryString.Split('.');
            }
            set
            {
                // Null or empty paths leave the category unchanged; dots inside later parts become
                // '_' so they do not add levels, but the first part is kept as is and is not
                // lower-cased.
                if (value != null && value.Length > 0)
                {
                    categoryString = value[0];
                    for (int i = 1; i < value.Length; i++)
                        categoryString = categoryString + "." + value[i].Replace('.', '_');
                }
            }
        }
        public int CompareTo(ModelingAttribute other)
        {
            // Lower priority sorts first; ties are broken by Name.
            int cmp = priority.CompareTo(other.priority);
            if (cmp == 0)
            {
                cmp = Name.CompareTo(other.Name);
            }
            return cmp;
        }
    
    }
}
