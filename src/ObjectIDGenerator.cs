using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UiPath.WebAppDotNetHook
{
    struct ObjectID
    {
        public ObjectID(uint id) { Value = id; }

        uint Value { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static ObjectID Parse(String s)
        {
            return new ObjectID(uint.Parse(s));
        }

        /// <summary>
        /// Wraps to 0 past uint.MaxValue in the default unchecked context. GetId detects this with
        /// the less-than check.
        /// </summary>
        public static ObjectID operator ++(ObjectID a)
        {
            return new ObjectID(a.Value + 1);
        }

        public static bool operator <(ObjectID a, ObjectID b)
        {
            return a.Value < b.Value;
        }

        public static bool operator >(ObjectID a, ObjectID b)
        {
            return a.Value > b.Value;
        }
    }

    /// <summary>
    /// This class is used for getting an ID for an object
    /// The ID can be used to reference the object from outside after the object is no longer on the stack.
    /// 
    /// This class does not hold a reference to the object - I used this mechanism so that we avoid path between GC roots and the object.
    /// *if this class holds a reference to the object there will be no knob to manually delete this object and it will leak electron resources indefinetely*
    /// 
    /// These IDs are local to each _different type_ of object i.e. IDs for JSBridgeObject won't have any collision with IDs for JSMethod objects
    /// because we keep a different instance of ObjectIDGenerator for each different class type of objects we want to store IDs for.
    /// 
    /// This class is not thread safe!
    /// Do not call from multiple threads!
    /// </summary>
    class WeakRefObjectIDGenerator
    {
        /// <summary>
        /// Keeps track of the current max object id
        /// </summary>
        ObjectID _nextId = new ObjectID(0);
        /// <summary>
        /// Set once and never cleared. After that, only objects that already have ids can be
        /// served.
        /// </summary>
        bool _idsWrappedAround = false;

        /// <summary>
        /// Main mapping - translates id to an instance of the object
        /// </summary>
        Dictionary<ObjectID, WeakReference<object>> _idToObject = new Dictionary<ObjectID, WeakReference<object>>();
        /// <summary>
        /// Secondary mapping - object hash codes are mapped to a list of objects (hash codes may collide)
        /// </summary>
        Dictionary<int, List<ObjectInfo>> _hashToObjects = new Dictionary<int, List<ObjectInfo>>();

        /// <summary>
        /// Returns an ID for an object
        /// If the object was not recently assigned an id it will generate a new one.
        /// 
        /// Returns FALSE on failure (handled gracefully).
        /// </summary>
        public bool GetId(
            object obj,
            out ObjectID outId,
            out bool firstTime)
        {
            firstTime = false;
            // The out id is 0 on failure, but 0 is also the first valid id, so callers must check
            // the return value.
            outId = new ObjectID(0);
            if (obj == null)
            {
                return false;
            }

            ObjectInfo info = FindObjectInfo(obj);

            if (_idsWrappedAround && info == null)
            {
                WebAppLogger.Error("WeakRefObjectIDGenerator.GetId - id generation wrapped around max value already! Can't add new objects.");
                return false;
            }

            if (info == null)
            {
                firstTime = true;
                // Post-increment: the current value is handed out, and the stored counter moves to
                // the next one.
                outId = _nextId++;

                // id generation wrapped around - this should never happen in practice
                if (_nextId < outId)
                {
                    WebAppLogger.Error("WeakRefObjectIDGenerator.GetId - id generation wrapped around max value!" +
                                    "This is a limitation of the current system - we only support " + outId.ToString() +
                                    " unique object instances in the same .NET app.");
                    _idsWrappedAround = true;
                }


                AddObject(obj, outId);
            }
            else
            {
                outId = info.Id;
            }

            return true;
        }

        public bool ContainsId(ObjectID id)
        {
            return _idToObject.ContainsKey(id);
        }

        /// <summary>
        /// Returns null both for unknown ids and for objects that have been collected. ContainsId
        /// can still be true for a collected object until cleanup runs.
        /// </summary>
        public object GetObjectFromId(ObjectID id)
        {
            object result;
            if (_idToObject.ContainsKey(id) && _idToObject[id].TryGetTarget(out result))
            {
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        
        #region private

        ObjectInfo FindObjectInfo(object targetObj)
        {
            // Uses identity hashes, so overridden Equals and GetHashCode on the object do not
            // affect lookup.
            int hashKey = RuntimeHelpers.GetHashCode(targetObj);
            if (!_hashToObjects.ContainsKey(hashKey))
            {
                return null;
            }
            ObjectInfo info = null;
            List<ObjectInfo> weakRefListForHash = _hashToObjects[hashKey];

            // Stale entries are removed after the loop, because removing them during the foreach
            // would invalidate the enumerator.
            List<ObjectInfo> nullReferences = new List<ObjectInfo>();

            // go through all objects with the hash until we find reference equality
            foreach (var objectInfo in weakRefListForHash)
            {
                object referencedObj;
                if (!objectInfo.ObjRef.TryGetTarget(out referencedObj))
                {
                    // referenced is stale, we'll remove it later
                    nullReferences.Add(objectInfo);
                }
                else if (targetObj == referencedObj)
                {
                    // we found an object with the given hash that is also reference equal to the object we are looking for
                    info = objectInfo;
                    break;
                }
            }

            // we only clean stale references when the stale reference's hash code was found (but object not) in the map
            // we could remove more often maybe but the garbage collector will do the job for us anyway
            // so we only remove stale references when we find their hash equal to what we are currently looking for
            foreach (var objectInfo in nullReferences)
            {
                WebAppLogger.Info($"WeakRefObjectIDGenerator cleaning up object id={objectInfo.Id} because it is no longer valid.");
                _idToObject.Remove(objectInfo.Id);
                // A hash key whose list becomes empty stays in the map.
                _hashToObjects[hashKey].Remove(objectInfo);
            }

            return info;
        }

        void AddObject(object obj, ObjectID id)
        {
            WebAppLogger.Info($"WeakRefObjectIDGenerator adding object id={id}.");

            ObjectInfo info = new ObjectInfo()
            {
                Id = id,
                ObjRef = new WeakReference<object>(obj)
            };

            int hashKey = RuntimeHelpers.GetHashCode(obj);

            if (_hashToObjects.ContainsKey(hashKey))
            {
                _hashToObjects[hashKey].Add(info);
            }
            else
            {
                _hashToObjects.Add(hashKey, new List<ObjectInfo>() { info });
            }
            
            // this will always succeed since we throw out when the id generator has wrapped around
            _idToObject.Add(id, new WeakReference<object>(obj));
        }

        class ObjectInfo
        {
            public WeakReference<object> ObjRef { get; set; }
            public ObjectID Id { get; set; }
        }

        #endregion
    }
}
