/*
 * Diagnoses memory by writing reports to files under Application.persistentDataPath. LogAllObjects
 * lists loaded Unity objects with texture sizes and per-type totals. LogAllTypes walks managed
 * objects by reflection, starting from static fields of every type in the executing assembly and
 * the assemblies it references, then from all Unity objects, and logs sizes per type plus the
 * reference chain to selected objects. CheckNewObjects keeps a texture snapshot between calls.
 * Both logging methods share the static file writer, which OpenFile sets and each method closes
 * and clears at its end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MemoryLeaksSearch
{
	public class IgMemoryLeaksSearch
	{
	    /// <summary> 
        /// Information about unity object
        /// </summary>
        private struct ObjectInformation
        {
            public String name;
            public String type;

            /// <summary>
            /// Copies the name and runtime type name at the moment the snapshot is taken.
            /// </summary>
            public ObjectInformation(UnityEngine.Object obj)
            {
                name = obj.name;
                type = obj.GetType().ToString();
            }
        }

	    /// <summary>
	    /// Texture snapshot from the previous CheckNewObjects call; null until the first call.
	    /// </summary>
	    private static Dictionary<UnityEngine.Object, ObjectInformation> lastObjects;

        /// <summary> 
        /// Object size information
        /// </summary>
        private struct ObjectSizeEntry
        {
            /// <summary>
            /// Only textures get a size, from IgUtils.CalculateTextureSizeBytes; every other object
            /// keeps size 0, which LogAllObjects uses to decide where the object is listed.
            /// </summary>
            public ObjectSizeEntry(UnityEngine.Object obj)
            {
                this.obj = obj;
                size = 0;
                if (obj is Texture)
                    size = IgUtils.CalculateTextureSizeBytes(obj as Texture);
            }

            public UnityEngine.Object obj;
            public int size;
        }

        /// <summary> 
        /// Summary size and count of objects of one type
        /// </summary>
        private struct SummAndCount
        {
            public int summ;
            public int count;
        }

        /// <summary> 
        /// Object reference entry
        /// </summary>
        private struct ObjectReference
        {
            /// <summary>
            /// field is null for array elements and roots; backRefId is the index, in the reference
            /// list, of the entry this one was found through, or -1 for roots. The hash is taken
            /// once here, and 0 is used if the object's GetHashCode throws.
            /// </summary>
            public ObjectReference(FieldInfo field, object obj, int id)
            {
                this.field = field;
                this.objRef = obj;
                this.backRefId = id;
                hashCode = 0;
                if (obj != null)
                {
                    try
                    {
                        hashCode = obj.GetHashCode();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public FieldInfo field;
            public object objRef;
            public int backRefId;
            public int hashCode;
        }

        /// <summary> 
        /// Object reference comparison class
        /// </summary>
        private class ObjectReferenceEqualityComparer : IEqualityComparer<ObjectReference>
        {
            /// <summary>
            /// Two entries match only when they hold the very same object, since == on object
            /// compares references; distinct objects that compare equal by their own Equals are
            /// both kept, and the cached hash only chooses the bucket.
            /// </summary>
            public bool Equals(ObjectReference obj1, ObjectReference obj2)
            {
                return obj1.objRef == obj2.objRef;
            }
            public int GetHashCode(ObjectReference obj)
            {

                return obj.hashCode;
            }
        }

        /// <summary> 
        ///  Log information for new objects since last check 
        /// </summary>
        public static void CheckNewObjects()
        {
            // Only textures are tracked. Each texture still present is removed from the previous
            // snapshot, so after the loop lastObjects holds just the textures from the last call
            // that are no longer found; the first call only records.
            UnityEngine.Object[] allObjects = (UnityEngine.Object[])Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            var current = new Dictionary<UnityEngine.Object, ObjectInformation>();
            foreach (UnityEngine.Object obj in allObjects)
            {
                if (!(obj is Texture))
                    continue;
                current.Add(obj, new ObjectInformation(obj));
                if (lastObjects == null)
                    continue;
                if (lastObjects.ContainsKey(obj))
                    lastObjects.Remove(obj);
            }

            if (lastObjects != null)
            {
                foreach (KeyValuePair<UnityEngine.Object, ObjectInformation> pair in lastObjects)
                {
                }
            }

            // The previous dictionary was altered in place above; the new snapshot becomes the
            // baseline for the next call.
            lastObjects = current;
        }

        /// <summary> 
        ///  Current log file
        /// </summary>
        static StreamWriter file;

        /// <summary> 
        /// Log all unity objects and all sub - textures to file
        /// </summary>
        public static void LogAllObjects()
		{
            // Nothing is logged if the file cannot be opened.
            if (!OpenFile("objects.log"))
                return;

			Resources.UnloadUnusedAssets();
            List<ObjectSizeEntry> sizes = new List<ObjectSizeEntry>();
            Dictionary<String, SummAndCount> hash = new Dictionary<String, SummAndCount>();
            UnityEngine.Object[] allObjects = (UnityEngine.Object[])Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
			foreach (UnityEngine.Object obj in allObjects)
			{
                // Text assets are left out of both the listing and the per-type totals.
                if (obj is TextAsset)
                    continue;
                string type = obj.GetType().ToString();
                ObjectSizeEntry entry = new ObjectSizeEntry(obj);
                // Objects without a size are written at once in scan order; sized textures are
                // held back and written after sorting.
                if (entry.size != 0)
				{
                    sizes.Add(entry);
				}
                else
                {
                    file.WriteLine("Loaded " + type + " '" + obj.name + "'");
                }

                SummAndCount summAndCount;
                // A missing type leaves the default struct with summ and count 0; because
                // SummAndCount is a struct, the updated copy must be stored back into the
                // dictionary.
                hash.TryGetValue(type, out summAndCount);
                summAndCount.summ += entry.size;
                summAndCount.count += 1;
				hash[type] = summAndCount; 
			}

            sizes.Sort(delegate(ObjectSizeEntry a, ObjectSizeEntry b)
  			{
  				// Sorts descending by size: comparing an entry of size 100 with one of size 300
  				// returns 200, so the 300 entry comes first.
  				return b.size - a.size;
			});

            foreach (ObjectSizeEntry entry in sizes)
            {
                file.WriteLine("Loaded " + entry.obj.GetType() + " '" + entry.obj.name + "', memory " + entry.size);
            }

            file.WriteLine("-------------------- by type --------------------");
            // Per-type totals are sorted by summed size, largest first; each count includes the
            // zero-size objects of that type.
            var pairs = hash.ToArray();
            Array.Sort(pairs, delegate(KeyValuePair<String, SummAndCount> a, KeyValuePair<String, SummAndCount> b)
            {
                return b.Value.summ - a.Value.summ;
            });

            foreach (var pair in pairs)
            {
                file.WriteLine(String.Format("{0} count: {1} size: {2}", pair.Key, pair.Value.count, pair.Value.summ));
            }

			// Closing and clearing the shared writer leaves it ready for the next OpenFile.
			file.Close();
			file = null;
        }

        /// <summary> 
        ///  Add assembly and all depends to list
        /// </summary>
        private static void AddAssembly(Assembly assembly, HashSet<Assembly> assemblies)
        {
            // The assembly is marked before its references are visited, so cycles among assemblies
            // cannot recurse forever.
            if (assemblies.Contains(assembly))
                return;

            assemblies.Add(assembly);

            foreach (var assemblyName in assembly.GetReferencedAssemblies())
            {
                try
                {
                    // An assembly that fails to load is skipped, together with any assembly
                    // reachable only through it.
                    Assembly referedAssembly = Assembly.Load(assemblyName);
                    if (referedAssembly != null)
                        AddAssembly(referedAssembly, assemblies);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary> 
        ///  Open a file for writing, delete if exists
        /// </summary>
        private static bool OpenFile(String fileName)
        {
            // Any earlier report with the same name is deleted first, so each run writes a fresh
            // file.
            string path = Application.persistentDataPath + "/" + fileName;
            if (File.Exists(path))
                File.Delete(path);
			
            file = File.CreateText(path);
            return file != null;
        }

        /// <summary> 
        ///  Check if the type is reference type
        /// </summary>
        private static bool IsReferenceType(Type typeInfo)
        {
            // Value types, including structs and enums, return false; class types, strings and
            // arrays pass. Only fields of types that pass are followed.
            if (typeInfo.IsValueType)
                return false;
            if (typeInfo.IsPrimitive)
                return false;
            if (!typeof(System.Object).IsAssignableFrom(typeInfo))
                return false;
            if (typeInfo == typeof(Char))
                return false;
            if (typeInfo == typeof(Int16))
                return false;
            if (typeInfo == typeof(Int32))
                return false;
            if (typeInfo == typeof(Int64))
                return false;
            if (typeInfo == typeof(UInt16))
                return false;
            if (typeInfo == typeof(UInt32))
                return false;
            if (typeInfo == typeof(UInt64))
                return false;
            if (typeInfo == typeof(SByte))
                return false;
            if (typeInfo == typeof(Byte))
                return false;
            if (typeInfo == typeof(Decimal))
                return false;
            if (typeInfo == typeof(Double))
                return false;
            if (typeInfo == typeof(Single))
                return false;
            return true;
        }

        /// <summary> 
        ///  Check if the array type is reference type
        /// </summary>
        private static bool IsReferenceArrayType(Type typeInfo)
        {
            // Only the exact one-dimensional primitive array types listed are rejected; others
            // such as bool[] or int[,] pass, and their elements are then filtered one by one
            // through IsReferenceType.
            if (typeInfo == typeof(Char[]))
                return false;
            if (typeInfo == typeof(Int16[]))
                return false;
            if (typeInfo == typeof(Int32[]))
                return false;
            if (typeInfo == typeof(Int64[]))
                return false;
            if (typeInfo == typeof(UInt16[]))
                return false;
            if (typeInfo == typeof(UInt32[]))
                return false;
            if (typeInfo == typeof(UInt64[]))
                return false;
            if (typeInfo == typeof(SByte[]))
                return false;
            if (typeInfo == typeof(Byte[]))
                return false;
            if (typeInfo == typeof(Decimal[]))
                return false;
            if (typeInfo == typeof(Double[]))
                return false;
            if (typeInfo == typeof(Single[]))
                return false;
            return true;
        }

        /// <summary> 
        ///  Add array objects references to list of objects
        /// </summary>
        private static void AddArrayObjectsReference(List<ObjectReference> objectReferences, HashSet<ObjectReference> objectHash, Array array, int id)
        {
            if (!IsReferenceArrayType(array.GetType()))
                return;

            if (array.Rank == 1)
            {
                for (int i = 0; i < array.Length; ++i)
                {
                    object value = array.GetValue(i);
                    if (value == null)
                        continue;
                    if (!IsReferenceType(value.GetType()))
                        continue;
                    // Array elements carry no field, so the back-trace output prints no "from"
                    // line for this link.
                    var objRef = new ObjectReference(null, value, id);
                    if (!objectHash.Contains(objRef))
                    {
                        objectHash.Add(objRef);
                        objectReferences.Add(objRef);
                    }
                }
            }
            else if (array.Rank > 1)
            {
                // ID is a multi-dimensional index that starts at all zeros; if any dimension is
                // empty there is nothing to visit.
                int[] ID = new int[array.Rank];
                for (int i = 0; i < array.Rank; i++)
                {
                    ID[i] = 0;
                    if (array.GetLength(i) == 0)
                        return;
                }
                ;

                while (true)
                {
                    object value = array.GetValue(ID);
                    if (value != null)
                    {
                        if (IsReferenceType(value.GetType()))
                        {
                            var objRef = new ObjectReference(null, value, id);
                            if (!objectHash.Contains(objRef))
                            {
                                objectHash.Add(objRef);
                                objectReferences.Add(objRef);
                            }
                        }
                    }

                    // Advances ID like an odometer with the first dimension fastest: for a 2x3
                    // array the order is (0,0), (1,0), (0,1), (1,1), (0,2), (1,2). When every
                    // dimension wraps, pos reaches ID.Length and the loop ends.
                    int pos = 0;
                    for (; pos < ID.Length; ++pos)
                    {
                        ID[pos]++;
                        if (ID[pos] < array.GetLength(pos))
                            break;
                        ID[pos] = 0;
                    }

                    if (pos >= ID.Length)
                        break;
                }
            }
        }

        /// <summary> 
        /// Recursively add object and all sub objects
        /// </summary>
        private static void AddObjectReference(List<ObjectReference> objectReferences, HashSet<ObjectReference> objectHash, Type typeInfo, object data, BindingFlags bindingFlags, int id)
        {
            // GetFields does not return private fields declared in base classes, which is why the
            // method recurses into BaseType below, stopping before System.Object.
            FieldInfo[] fields = typeInfo.GetFields(bindingFlags);

            foreach (FieldInfo field in fields)
            {
                Type ftype = field.FieldType;
                if (!IsReferenceType(ftype))
                    continue;

                object value = null;
                // A field whose value cannot be read is treated as null and skipped; in the static
                // pass data is null and static fields are read.
                try
                {
                    value = field.GetValue(data);
                }
                catch (Exception)
                {
                }
                
                if (value == null)
                    continue;

                // Only the first path to an object is kept: if the object is already in
                // objectHash, this reference is dropped and the earlier back chain remains.
                var objRef = new ObjectReference(field, value, id);
                if (!objectHash.Contains(objRef))
                {
                    objectHash.Add(objRef);
                    objectReferences.Add(objRef);
                }
            }

            // Array contents are added after the fields and share the same parent index.
            if (typeInfo.IsArray && data != null)
            {
                AddArrayObjectsReference(objectReferences, objectHash, data as Array, id);
            }

            if (typeInfo.BaseType != null && (typeInfo.BaseType != typeof(System.Object)))
            {
                AddObjectReference(objectReferences, objectHash, typeInfo.BaseType, data, bindingFlags, id);
            }
        }

        /// <summary>
        /// Check if we should not add this type
        /// </summary>
        private static bool IgnoredType(Type typeInfo)
        {
            // Types with no namespace are never ignored. Types of this namespace are skipped,
            // which keeps this class's own static state out of the walk.
            if (String.IsNullOrEmpty(typeInfo.Namespace))
                 return false;
            if (typeInfo.Namespace == "MemoryLeaksSearch")
                return true;
            if (typeInfo.Namespace == "System")
            {
                if (typeInfo.FullName == "System.NumberFormatter")
                    return true;
                if (typeInfo.FullName == "System.TermInfoDriver")
                    return true;
            }
            if (typeInfo.Namespace == "System.Globalization")
                return true;
            if (typeInfo.Namespace == "System.ComponentModel")
                return true;
            // Primitives reach this check after the System namespace tests; boxed primitives found
            // through object-typed fields stay in the list but are not expanded.
            if (typeInfo.IsPrimitive)
                return true;
            if (typeInfo.Namespace == "Mono")
                return true;
            if (typeInfo.Namespace.StartsWith("Mono."))
                return true;

            return false;
        }

        /// <summary>
        /// Get size of a type
        /// </summary>
        private static int SizeOfType(Type t)
        {
            // Value types use Marshal.SizeOf; every reference type counts as 4.
            if (t.IsValueType)
                return Marshal.SizeOf(t);
            else
                return 4;
        }

        /// <summary>
        /// Walk the object tree and add objects references to a list
        /// </summary>
        private static void AddReferences(List<ObjectReference> objectReferences, HashSet<ObjectReference> objectHash, int start)
        {
            // The list grows while it is scanned and Count is re-read on each pass, so this works
            // as a breadth-first worklist; it ends because objectHash admits each object only
            // once. Each child records pos as its parent, so a parent's index is always lower than
            // its child's.
            for (int pos = start; pos < objectReferences.Count; pos++)
            {
                var objRef = objectReferences[pos];

                if (objRef.objRef == null)
                    continue;

                Type typeInfo = objRef.objRef.GetType();
                // Ignored objects stay in the list and are counted, but their fields are not
                // followed.
                if (IgnoredType(typeInfo))
                    continue;

                AddObjectReference(objectReferences, objectHash, typeInfo, objRef.objRef, (BindingFlags)(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), pos);
            }
        }

        /// <summary>
        /// Memory size and type
        /// </summary>
        private class MemorySize
        {
            public int number;
            public Type type;
            public int size;

            public static int Compare(MemorySize x, MemorySize y)
            {
                // Orders by total size, largest first.
                return y.size - x.size;
            }
        }

        /// <summary>
        /// Log all objects, types and reference paths to file
        /// </summary>
        public static void LogAllTypes()
        {
            if (!OpenFile("types.log"))
                return;
            // Passing true lets a collection run before the total is read; the value is then cast
            // to int.
            int totalMem = (int)GC.GetTotalMemory(true);
            HashSet<Assembly> assemblies = new HashSet<Assembly>();
            AddAssembly(Assembly.GetExecutingAssembly(), assemblies);

            HashSet<ObjectReference> objectHash = new HashSet<ObjectReference>(new ObjectReferenceEqualityComparer());
            List<ObjectReference> objectReferences = new List<ObjectReference>();

            foreach (Assembly assembly in assemblies)
            {
                Type[] types = assembly.GetTypes();
                foreach (Type typeInfo in types)
                {
                    if (IgnoredType(typeInfo))
                        continue;

                    // Static pass: data is null, so only static fields are read, and the resulting
                    // roots get backRefId -1.
                    AddObjectReference(objectReferences, objectHash, typeInfo, null,
                                       (BindingFlags)(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic), -1);
                }
            }

            AddReferences(objectReferences, objectHash, 0);

            // Entries before start have already been walked, so the second AddReferences call
            // expands only the Unity objects added here and what they reach. A Unity object
            // already found from statics is not added again and keeps its earlier chain.
            int start = objectReferences.Count;
            UnityEngine.Object[] allObjects = (UnityEngine.Object[])Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            foreach (var obj in allObjects)
            {
                var objRef = new ObjectReference(null, obj, -1);
                if (!objectHash.Contains(objRef))
                {
                    objectHash.Add(objRef);
                    objectReferences.Add(objRef);
                }
            }

            AddReferences(objectReferences, objectHash, start);

            // compute total memory used by each object type
            Dictionary<Type, MemorySize> memories = new Dictionary<Type, MemorySize>();
            for (int pos = 0; pos < objectReferences.Count; pos++)
            {
                var objRef = objectReferences[pos];
                if (objRef.objRef == null)
                    continue;

                Type typeInfo = objRef.objRef.GetType();
                MemorySize size;
                // One MemorySize per runtime type: size sums IgUtils.GetMonoObjectSize over each
                // object reached, and number counts those objects.
                if (!memories.TryGetValue(typeInfo, out size))
                {
                    size = new MemorySize();
                    size.type = typeInfo;
                    memories.Add(typeInfo, size);
                }

                size.number++;
                size.size += (int)IgUtils.GetMonoObjectSize(objRef.objRef);
            }

            int totalSum = 0;
            List<MemorySize> memSizes = new List<MemorySize>();
            foreach (var pair in memories)
            {
                memSizes.Add(pair.Value);
                totalSum += pair.Value.size;
            }
            memSizes.Sort(new Comparison<MemorySize>(MemorySize.Compare));
            
            file.WriteLine(string.Format("Total memory {0}  summ {1}", totalMem.ToString(), totalSum));
            // dump used types info
            foreach (var size in memSizes)
            {
                // The last column is the average size per object; number is at least 1 because an
                // entry is created only when an object is counted.
                file.WriteLine(string.Format("Size {0} in {1} of {2}({3})", size.size, size.number, size.type.FullName, size.size / size.number));
            }
            
            for (int pos = 0; pos < objectReferences.Count; pos++)
            {
                var objRef = objectReferences[pos];
                if (objRef.objRef == null)
                    continue;

                // Any failure while writing one entry skips only that entry.
                try
                {
                    bool write = false;
                    Type typeInfo = objRef.objRef.GetType();
                    if (typeInfo == typeof (PackedSprite))
                    {
                        PackedSprite sprite = objRef.objRef as PackedSprite;
                        bool valid = sprite != null && sprite.gameObject != null;
                        file.WriteLine("PackedSprite: " + (!valid ? "null" : Util.GetRootName(sprite.gameObject)));
                        if (!valid)
                            write = true;
                    }

                    // The GameObject test uses Unity's overloaded ==, so a destroyed GameObject
                    // still held by a managed reference compares equal to null here; such entries,
                    // invalid PackedSprites and every IgGuideTitle get their reference chain
                    // written.
                    if (typeInfo == typeof (GameObject))
                    {
                        GameObject gameObject = objRef.objRef as GameObject;
                        file.WriteLine("GameObject: " + (gameObject == null ? "null" : Util.GetRootName(gameObject)));
                        if (gameObject == null)
                            write = true;
                    }

                    if (typeInfo == typeof(IgGuideTitle))
                        write = true;

                    if (write)
                    {
                        file.WriteLine("Reference to " + typeInfo.FullName);
                        try
                        {
                            // Reading name on a destroyed Unity object can throw; the name line is
                            // then skipped.
                            if (typeof (UnityEngine.Object).IsAssignableFrom(typeInfo))
                            {
                                file.WriteLine(" Unity name : " + ((objRef.objRef as UnityEngine.Object).name));
                            }
                        }
                        catch (Exception)
                        {
                        }
                        var backRef = objRef;
                        // Follows backRefId toward a root, printing each field link; backRefId is
                        // always lower than the current index, so the walk ends at a root with -1.
                        while (true)
                        {
                            if (backRef.field != null)
                            {
                                file.WriteLine("  from " + backRef.field.ReflectedType.FullName + " -> " + backRef.field.Name);
                            }
                            if (backRef.backRefId < 0)
                                break;
                            backRef = objectReferences[backRef.backRefId];
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            file.Close();
            file = null;
        }
	}
}
