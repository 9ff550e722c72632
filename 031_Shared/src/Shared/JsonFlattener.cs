namespace Shared
{
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    [ExcludeFromCodeCoverage]
    public static class JsonFlattener
    {
        /// <summary>
        /// Key - Value pair extension method
        /// </summary>
        /// <param name="json">Json string</param>
        /// <returns></returns>
        public static System.Collections.Generic.Dictionary<object, object> ToFlatDictionary(this string json)
        {
            // A null or empty string returns a new empty dictionary and the text is never parsed.
            if (string.IsNullOrEmpty(json))
            { return new System.Collections.Generic.Dictionary<object, object>(); }

            var converters = new Newtonsoft.Json.JsonConverter[1];
            converters[0] = new ObjectDictionaryConverter();
            // Parsing runs with ObjectDictionaryConverter as the only converter for the resulting
            // dictionary.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<object, object>>(json, converters);
        }

        #region Container for Mapping Json flattened keys and array values
        /// <summary>
        /// All of this state is static, so it is shared across every call and every level of
        /// recursion. Each step below depends on what earlier steps left in these fields, which is
        /// why the resets come in a fixed order.
        /// </summary>
        private static int innerArrayCount;

        /// <summary>
        /// Number of current inner array items
        /// </summary>
        public static int InnerArrayCount
        {
            get
            {
                return innerArrayCount;
            }
            private set
            {
                innerArrayCount = value;
            }
        }
        // Multi-dimensional arrays
        private static int arrayIndex = 0;
        private static System.Collections.Generic.Dictionary<object, object> flatDictionary = new System.Collections.Generic.Dictionary<object, object>();
        // For multi-dimensional arrays
        private static System.Collections.Generic.Dictionary<object, object> currentDictionary = new System.Collections.Generic.Dictionary<object, object>();
        // For multi-dimensional arrays
        private static System.Collections.Generic.Dictionary<object, object> arrayDictionary = new System.Collections.Generic.Dictionary<object, object>();
        #endregion

        /// <summary>
        /// Converts a given Json data object into dictionary collection
        /// </summary>
        /// <param name="property">JsonData as a JProperty</param>
        /// <returns></returns>
        private static System.Collections.Generic.Dictionary<object, object> ConvertToDictionary(Newtonsoft.Json.Linq.JProperty property)
        {
            // A child that is not a JProperty arrives here as null through the "as JProperty"
            // casts at the call sites. It then yields an empty dictionary instead of throwing.
            if ((object)property == null)
            { return new System.Collections.Generic.Dictionary<object, object>(); }

            // Ordering by a bool descending puts true first. Children that hold objects or arrays
            // are handled before plain values, so their nodes exist before simple keys are added
            // beside them.
            foreach (var token in (from jtoken in property.Children()
                                   orderby jtoken.Children().Select(c => c.Type).Contains(JTokenType.Object) || jtoken.Children().Select(c => c.Type).Contains(JTokenType.Array) descending /* descending order to make dictionaries within dictionaries*/
                                   select jtoken))
            {
                switch (token.Type)
                {
                    // Nested Json
                    case Newtonsoft.Json.Linq.JTokenType.Object:
                        // Checking for each child for hierarchy
                        foreach (var child in (from props in token.Children() // Getting child span
                                               orderby props.Children().Select(c => c.Type).Contains(JTokenType.Object) || props.Children().Select(c => c.Type).Contains(JTokenType.Array) descending
                                               select props))
                        {
                            // recall the function until all child be inside a dictionary collection
                            ConvertToDictionary(child as JProperty);
                        }

                        // Adding value into a queued flat dictionary
                        MergeIntoHierarchy(flatDictionary, token.Path); // Getting last node to a flat dictionary
                        // This is a new instance rather than Clear(), because MergeIntoHierarchy
                        // may have stored this very dictionary by reference. Clearing it would
                        // empty the node just placed in the hierarchy.
                        currentDictionary = new System.Collections.Generic.Dictionary<object, object>();
                        break;

                    // Json Array (For multi-dimensional arrays)
                    case Newtonsoft.Json.Linq.JTokenType.Array:
                        // will be read by nested hierarchies in an order
                        dynamic jArrayValue = null;
                        if (token != null)
                        {
                            if (token.Any())
                            {
                                // Array of simple values (any first item that is not an object)
                                if (token != null && token.Children().FirstOrDefault().Type != Newtonsoft.Json.Linq.JTokenType.Object)
                                {
                                    InnerArrayCount = 0;
                                    jArrayValue = token.ToObject<System.Collections.Generic.List<object>>();
                                    foreach (var arrayItem in jArrayValue)
                                    {
                                        // Keys run Array0, Array1, … in array order. For ["x","y"]
                                        // the result is Array0="x" and Array1="y".
                                        currentDictionary.Add(string.Format("Array{0}", InnerArrayCount), arrayItem);
                                        InnerArrayCount = InnerArrayCount + 1;
                                    }

                                    // Inside an array of objects, the simple array is attached
                                    // under the element currently being built. arrayIndex - 1 is
                                    // the index last added by AddArrayEntry. For example, after
                                    // two elements under root "r", the prefix is "r.Array1.".
                                    if (arrayDictionary.Count > 0)
                                    {
                                        string prefix;
                                        if (arrayDictionary.Count > 0)
                                            prefix = string.Format("{0}.Array{1}.", arrayDictionary.First().Key.ToString(), arrayIndex - 1);
                                        else
                                            prefix = "";

                                        SetHierarchyValue(arrayDictionary, string.Concat(prefix, token.Path)); // Joining last level key to hierarchy (dot notation)

                                        // Leaves the switch for this token, and the simple array
                                        // stays inside arrayDictionary.
                                        break; // Breaking remaining children to continue next parent node
                                    }

                                    // Only the last path segment is used as the key here. For
                                    // "a.b.tags" the node is stored under "tags".
                                    SetHierarchyValue(currentDictionary, token.Path.Split('.').Last() ?? "");
                                    var keys = currentDictionary.Keys.ToList();
                                    var entries = new System.Collections.Generic.Dictionary<object, object>();
                                    foreach (string key in keys.ToList())
                                    {
                                        // Array entries are dropped and only named nodes are kept.
                                        // The last key of the first kept node is then removed
                                        // before that node is stored alone.
                                        if (!System.Text.RegularExpressions.Regex.IsMatch(key, @"^Array\d+$"))
                                        { entries.Add(key, currentDictionary[key]); }
                                    }
                                    currentDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                    var firstEntry = entries.First().Value as System.Collections.Generic.Dictionary<object, object>;
                                    firstEntry.Remove((entries.First().Value as System.Collections.Generic.Dictionary<object, object>).Last().Key);
                                    currentDictionary.Add(entries.First().Key, entries.First().Value);
                                    break;
                                }

                                // Any array whose first item is an object is read as a list
                                // of JObject.
                                jArrayValue = token.ToObject<System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject>>();

                                #region tricky part mapping multiple very similar keys with different nested arrays since their values remain on the heap
                                // adding a 'Array{n}' existinsion identification between nested dictionaries
                                // , so multiple arrays can not overwrite each others values.

                                foreach (var arrayObject in jArrayValue)
                                {
                                    var jObject = (Newtonsoft.Json.Linq.JObject)arrayObject;
                                    // Properties that hold arrays are excluded here and handled
                                    // after AddArrayEntry, so the element's plain values are
                                    // recorded before nested arrays are built under it.
                                    dynamic properties = (from jprop in jObject.Children()
                                                          where !jprop.Children().Select(c => c.Type).Contains(JTokenType.Array)
                                                          orderby jprop.Children().Select(c => c.Type).Contains(JTokenType.Object) descending
                                                          select jprop);
                                    foreach (var nestedProperty in properties)
                                    {
                                        // Adding and replacing into new dictionary to deeper value to a last array key
                                        ConvertToDictionary(nestedProperty as JProperty);
                                    }

                                    // The element is filed under the array's path as
                                    // Array{arrayIndex}. Together with the resets that follow,
                                    // each element gets its own dictionary.
                                    AddArrayEntry(arrayDictionary, token.Path);

                                    // Clearing current dictionary container for an next (different) array
                                    flatDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                    currentDictionary = new System.Collections.Generic.Dictionary<object, object>();

                                    #region for captuing nested arrays
                                    dynamic arrayProperties = (from jprop in jObject.Children() // Json.Net JContainer.Children
                                                               where jprop.Children().Select(c => c.Type).Contains(JTokenType.Array)  // filter
                                                               select jprop);
                                    foreach (var arrayProperty in arrayProperties)
                                    { // Capturing nested arrays to re-enter the common method as new object
                                        // Each nested array re-enters the method while
                                        // arrayDictionary still holds the outer array. That is
                                        // what makes the prefix at line 107 point at the current
                                        // element.
                                        ConvertToDictionary(arrayProperty as JProperty);
                                    }
                                    #endregion

                                    flatDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                    currentDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                }
                                #endregion

                                // The finished array hierarchy becomes the result returned at line
                                // 202. arrayIndex goes back to 0 so the next array starts again at
                                // Array0.
                                flatDictionary = arrayDictionary;
                                arrayDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                currentDictionary = new System.Collections.Generic.Dictionary<object, object>();
                                arrayIndex = 0;
                            }
                        }

                        break;
                    // Single hierarchy key with value
                    default:
                        // A token with no child values is read directly as a string. Otherwise the
                        // first child value is used.
                        if (!token.Values().Any()) // Children are empty
                        {
                            currentDictionary.Add( // Adding to a flat dict
                                token.Path.Split('.').Last(),
                                token.Value<string>());
                        }
                        else
                        {
                            currentDictionary.Add(
                                token.Path.Split('.').Last(), // Key consists of 'parent.child.value' remove nested hierarchy
                                token.Values()?.First()?.Value<string>());
                        }

                        break;
                }
            }

            // A non-empty flatDictionary takes priority, and currentDictionary is returned only
            // when no hierarchy was built.
            if (flatDictionary.Count != 0)
            { return flatDictionary; }
            else
            { return currentDictionary; }
        }

        /// <summary>
        /// Mapping parent node to object with array values
        /// , generating dynamic array index identifications for multi-dimensional arrays
        /// </summary>
        /// <param name="mapping">Mapping Dictionary</param>
        /// <param name="key">JObject Json.NET object key containing 'Array' key and need of mapping into a common dictionary by superclass</param>
        private static void AddArrayEntry(System.Collections.Generic.Dictionary<object, object> mapping, string key)
        {
            // Creating dictionary structure for each of the collections = per array values
            string rootKey = key.Split('.').First();
            bool isLastSegment = key.IndexOf('.') < 0;
            // mapping an existinsion ref. key of a potential array with the same child key values with different values ordered by index
            key = key.Substring(key.IndexOf('.') + 1); // Removing superclass of the key

            // Splitting works one segment at a time. For "a.b.c" the root is "a" and the rest is
            // "b.c". With no dot left, IndexOf gives -1, so Substring(0) keeps the whole key and
            // isLastSegment marks the last segment.
            if (mapping.ContainsKey(rootKey)) // Containing a same key as an array
            {
                if (isLastSegment) // Last key of the dictionary, will be creating an array with parent/key array index
                {
                    var arrays = mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>;
                    // The first entry gathered in flatDictionary is carried into the element's
                    // dictionary before it is filed.
                    if (flatDictionary.Count > 0)
                    { currentDictionary.Add(flatDictionary.First().Key, flatDictionary.First().Value); }

                    // arrayIndex grows once per filed element, so sibling elements get Array0,
                    // Array1, … in input order.
                    arrays.Add(string.Format("Array{0}", arrayIndex), currentDictionary); arrayIndex++; // first array index is 0
                }
                else // Repeat method for every key in hierarchy
                { AddArrayEntry(mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>, key); }
            }
            else
            {
                // Newly created array content in multiple nested hierarchies will be added as a new object
                mapping.Add(rootKey, new System.Collections.Generic.Dictionary<object, object>());
                // An absent root is created as an empty node, and the same key is retried so the
                // branch above can handle it.
                AddArrayEntry(mapping, key);
            }
        }

        /// <summary>
        /// Mapping parent node to object with array values
        /// , copies the current values into the node of the given key
        /// </summary>
        /// <param name="mapping">Mapping Dictionary</param>
        /// <param name="key">JObject Json.NET object key containing 'Array' key and need of mapping into a common dictionary by superclass</param>
        /// <remarks>'currentDictionary' is used as reference (so data would be brought as it is)</remarks>
        private static void MergeIntoHierarchy(System.Collections.Generic.Dictionary<object, object> mapping, string key)
        {
            // Creating dictionary structure for each of the collections = per array values
            string rootKey = key.Split('.').First();
            bool isLastSegment = key.IndexOf('.') < 0;
            // mapping an existinsion ref. key of a potential array with the same child key values with different values ordered by index
            key = key.Substring(key.IndexOf('.') + 1); // Removing superclass of the key

            // Segments are read one at a time as in AddArrayEntry. "a.b" resolves to root "a", then
            // "b", which is the last segment.
            if (mapping.ContainsKey(rootKey)) // Containing a same key as an array
            {
                if (isLastSegment) // Last key of the dictionary
                {
                    var target = mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>;

                    // Taking the current child values into the existing node
                    foreach (var pair in currentDictionary)
                    {
                        // Dictionary.Add throws ArgumentException if the existing node already has
                        // one of these keys.
                        target.Add(pair.Key, pair.Value);
                    }
                }
                else
                {
                    MergeIntoHierarchy(mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>, key);  /* Repeat method for every key in hierarchy */
                    return;
                }
            }
            else
            {
                if (isLastSegment) // Lst element of the object
                {
                    // A new last node stores currentDictionary by reference, not by copy.
                    mapping.Add(rootKey, currentDictionary);
                    return;
                }
                else
                {
                    // postlevel structure of the desired values while the loop continues
                    mapping.Add(rootKey, new System.Collections.Generic.Dictionary<object, object>());
                    // Missing intermediate nodes are created empty on the way down the path.
                    MergeIntoHierarchy(mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>, key);  /* Repeat method for every key in hierarchy */
                }
            }
        }

        /// <summary>
        /// Mapping parent node to object with array values
        /// , sets the current values as the node of the given key
        /// </summary>
        /// <param name="mapping">Mapping Dictionary</param>
        /// <param name="key">JObject Json.NET object key containing 'Array' key and need of mapping into a common dictionary by superclass</param>
        /// <remarks>'currentDictionary' is used as reference (so data would be brought as it is)</remarks>
        private static void SetHierarchyValue(System.Collections.Generic.Dictionary<object, object> mapping, string key)
        {
            // Creating dictionary structure for each of the collections = per array values
            string rootKey = key.Split('.').First();
            bool isLastSegment = key.IndexOf('.') < 0;
            // mapping an existinsion ref. key of a potential array with the same child key values with different values ordered by index
            key = key.Substring(key.IndexOf('.') + 1); // Removing superclass of the key

            if (mapping.ContainsKey(rootKey)) // Containing a same key as an array
            {
                // Unlike MergeIntoHierarchy, an existing node is replaced by currentDictionary
                // rather than merged into.
                if (isLastSegment) // Last key of the dictionary
                {
                    (mapping)[rootKey] = currentDictionary;
                }
                else // Repeat method for every key in hierarchy
                { SetHierarchyValue(mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>, key); /* Root structure as a static reference */ }
            }
            else
            {
                if (isLastSegment)
                { mapping.Add(rootKey, currentDictionary); }
                else
                {
                    // Newly created array content = multiple nested hierarchies
                    mapping.Add(rootKey, new System.Collections.Generic.Dictionary<object, object>());
                    SetHierarchyValue(mapping[rootKey] as System.Collections.Generic.Dictionary<object, object>, key);
                }
            }
        }
    }
}
