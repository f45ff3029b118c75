using System.Collections.Generic;
using UnityEngine;

public class DependencyManager : MonoBehaviour
{
    /// <summary>
    /// Delegate to call when an object is ready.
    /// </summary>
    public delegate void FunctionSingle(Object obj);

    /// <summary>
    /// Delegate to call when multiple objects are ready.
    /// </summary>
    public delegate void FunctionMulti(params Object[] obj);

    /// <summary>
    /// A function with a combination of objects ready to go.
    /// </summary>
    private abstract class BlockedFunc
    {
        public abstract void SetObject(int i, Object obj);
        public abstract void Check();
    }

    /// <summary>
    /// One blocked function with one specified blocked Object
    /// </summary>
    private class BlockedFuncSingle : BlockedFunc
    {
        private FunctionSingle function;

        public BlockedFuncSingle(FunctionSingle func, Promise promise)
        {
            this.function = func;
            promise.AddFunction(this, 0);
        }

        public override void SetObject(int i, Object obj)
        {
            function(obj);
        }

        public override void Check()
        {
        }
    }

    /// <summary>
    /// One blocked function with multiple dependencies
    /// </summary>
    private class BlockedFuncMulti : BlockedFunc
    {
        private FunctionMulti function;
        private Object[] objects;

        public BlockedFuncMulti(FunctionMulti func, Promise[] promises)
        {
            this.function = func;
            objects = new Object[promises.Length];
            int i = 0;
            foreach(Promise p in promises)
            {
                p.AddFunction(this, i++);
            }
            Check();
        }

        public override void SetObject(int i, Object obj)
        {
            objects[i] = obj;
        }

        public override void Check()
        {
            foreach(Object o in objects)
            {
                if(o == null)
                    return;
            }
            function(objects);
        }
    }

    /// <summary>
    /// Promise of an Object.
    /// </summary>
    private class Promise
    {
        /// <summary>
        /// The structure for keeping track of which function to call with what argument.
        /// </summary>
        private struct FunctionAndIndex
        {
            private BlockedFunc func;
            private int index;

            public FunctionAndIndex(BlockedFunc f, int i)
            {
                this.func = f;
                this.index = i;
            }

            public void SetObject(Object obj)
            {
                func.SetObject(index, obj);
                func.Check();
            }
        }

        private Object obj;
        private List<FunctionAndIndex> functions;   // null if obj is valid

        public Promise(Object o)
        {
            obj = o;
            functions = (obj == null) ? new List<FunctionAndIndex>() : null;
        }

        public void AddFunction(BlockedFunc func, int index)
        {
            if(obj != null)
            {
                func.SetObject(index, obj);
            }
            else
            {
                functions.Add(new FunctionAndIndex(func, index));
            }
        }

        public void SetValue(Object o)
        {
            if(obj != null)
            {
                throw new System.Exception("Promise.SetValue called more than once");
            }
            obj = o;
            foreach(FunctionAndIndex fi in functions)
            {
                fi.SetObject(obj);
            }
            functions = null;
        }
    }

    private static DependencyManager _instance;
    Dictionary<string, Promise> promises;

    /// <summary>
    /// Gets the <c>DependencyManager</c> object.
    /// </summary>
    public static DependencyManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType(typeof(DependencyManager)) as DependencyManager;
                if(_instance == null)
                {
                    GameObject go = new GameObject("_DependencyManager");
                    _instance = go.AddComponent<DependencyManager>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        promises = new Dictionary<string, Promise>();
    }

    void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// Return a <c>Promise</c> of an object with the given <c>tag</c>.
    /// </summary>
    /// <param name="tag">Tag.</param>
    private Promise PromiseForTag(string tag)
    {
        Promise p;
        if(!promises.TryGetValue(tag, out p))
        {
            p = new Promise(null);
            promises[tag] = p;
        }
        return p;
    }
    
    
    /// <summary>
    /// Call <c>func</c> with one argument when the object with the given tag is ready for use.
    /// This works along-side <c>NotifyObjectReady</c> to provide a safe way of referrring
    /// to objects that have to be created somewhere else without dealing with name conflicts
    /// or dependency problems when initializing.
    /// </summary>
    /// <param name="func">Function to call.</param>
    /// <param name="tag">Tag that was used in <c>NotifyObjectReady</c>.</param>
    public void CallWhenObjectReady(FunctionSingle func, string tag)
    {
        new BlockedFuncSingle(func, PromiseForTag(tag));
    }
    
    /// <summary>
    /// Call <c>func</c> with all of the given arguments if all of the requested objects
    /// are ready (From <c>NotifyObjectReady</c>).
    /// </summary>
    /// <param name="func">Function to call</param>
    /// <param name="tags">Tags that were used in the calls to <c>NotifyObjectReady</c>.</param>
    public void CallWhenObjectsReady(FunctionMulti func, params string[] tags)
    {
        Promise[] promises = new Promise[tags.Length];
        for(int i = 0; i < tags.Length; i++)
        {
            promises[i] = PromiseForTag(tags[i]);
        }
        new BlockedFuncMulti(func, promises);
    }
    
    /// <summary>
    /// If anybody is waiting on a blocked function, call it with the given object,
    /// otherwise cache the object and call the function in any subsequent use of
    /// <c>CallWhenObjectReady</c> or <c>CallWhenObjectsReady</c>.
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="obj">Object.</param>
    public void NotifyObjectReady(string tag, Object obj)
    {
        Promise p;
        if(!promises.TryGetValue(tag, out p))
        {
            p = new Promise(obj);
            promises[tag] = p;
        }
        else
        {
            p.SetValue(obj);
        }
    }
}
