// Stand-in for iTween (the plug-in is absent): each tween is an iTween component on its target that really moves, turns,
// scales or counts over time with the easing asked, calls its callbacks by SendMessage and removes itself when done.
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutQuad,
        easeOutCubic,
        easeInOutCubic,
        easeOutExpo,
        easeInOutExpo,
        easeInBack,
        easeInOutBack
    }

    enum LoopType
    {
        none,
        loop,
        pingPong
    }

    string type, method;
    float time = 1f, delay, elapsed;
    EaseType easeType = EaseType.easeOutExpo;
    LoopType loopType;
    Space space = Space.Self;
    bool isLocal, running, reverse, stopped;
    Vector3 from, to, amount, applied;
    float valueFrom, valueTo;
    GameObject onStartTarget, onUpdateTarget, onCompleteTarget;
    string onStart, onUpdate, onComplete;
    object onStartParams, onUpdateParams, onCompleteParams;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
            table.Add(args[i], args[i + 1]);
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", "to");
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", "by");
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", "to");
    }

    public static void RotateBy(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", "by");
    }

    public static void RotateAdd(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", "add");
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "value", "to");
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Hash("amount", amount, "time", time), "punch", "scale");
    }

    public static void ShakeRotation(GameObject target, Hashtable args)
    {
        Launch(target, args, "shake", "rotation");
    }

    static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        var clean = new Hashtable();
        foreach (DictionaryEntry entry in args)
            clean[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        // As iTween does: a running tween of the same kind on that object gives way to the new one.
        if (type != "value")
            foreach (iTween other in target.GetComponents<iTween>())
                if (other.type == type && other.method == method && !other.stopped)
                    other.Stop();
        var tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.method = method;
        tween.Setup(clean);
    }

    void Setup(Hashtable args)
    {
        // Only time sets the length here; keys iTween also reads, such as speed, name or
        // ignoretimescale, have no effect in this stub.
        time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        // Only the eight curves of EaseType exist here, fewer than iTween offers; an unknown name
        // logs an error and leaves the linear curve, since Enum.TryParse writes its out argument
        // even when it fails.
        if (args["easetype"] is EaseType ease)
            easeType = ease;
        else if (args["easetype"] is string easeName && !Enum.TryParse(easeName, true, out easeType))
            Debug.LogError("iTween: unknown easetype " + easeName);
        // Only a loop type given as a string is read, as this enum is private; iTween also accepts
        // a value of its public LoopType enum.
        if (args["looptype"] is string loopName)
            Enum.TryParse(loopName, true, out loopType);
        if (args["space"] is Space s)
            space = s;
        isLocal = args["islocal"] is bool local && local;

        onStart = args["onstart"] as string;
        onUpdate = args["onupdate"] as string;
        onComplete = args["oncomplete"] as string;
        onStartTarget = args["onstarttarget"] as GameObject ?? gameObject;
        onUpdateTarget = args["onupdatetarget"] as GameObject ?? gameObject;
        onCompleteTarget = args["oncompletetarget"] as GameObject ?? gameObject;
        onStartParams = args["onstartparams"];
        onUpdateParams = args["onupdateparams"];
        onCompleteParams = args["oncompleteparams"];

        // Targets named by a Transform are read now, as iTween does.
        string key = method != "to" || type == "value" ? "amount" : type == "move" ? "position" : "rotation";
        object target = args[key];
        if (target is Transform t)
            to = key == "position" ? (isLocal ? t.localPosition : t.position) : t.eulerAngles;
        else if (target is Vector3 v)
            to = v;
        amount = to;
        if (type == "value")
        {
            // Only numbers are handled for from and to here, while iTween's ValueTo also tweens
            // Vector3, Color and Rect values.
            valueFrom = Convert.ToSingle(args["from"]);
            valueTo = Convert.ToSingle(args["to"]);
        }
        to = new Vector3(Axis(args, "x", to.x), Axis(args, "y", to.y), Axis(args, "z", to.z));
        amount = new Vector3(Axis(args, "x", amount.x), Axis(args, "y", amount.y), Axis(args, "z", amount.z));
        if (type == "rotate" && method == "by")
            amount *= 360f;
    }

    static float Axis(Hashtable args, string name, float otherwise)
    {
        return args.Contains(name) ? Convert.ToSingle(args[name]) : otherwise;
    }

    void Stop()
    {
        stopped = true;
        Destroy(this);
    }

    void Update()
    {
        if (stopped)
            return;
        if (!running)
        {
            delay -= Time.deltaTime;
            if (delay > 0f)
                return;
            running = true;
            Begin();
            Send(onStartTarget, onStart, onStartParams);
        }
        elapsed += Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Apply(reverse ? 1f - t : t);
        if (onUpdate != null)
            Send(onUpdateTarget, onUpdate, type == "value" ? Value(reverse ? 1f - t : t) : onUpdateParams);
        if (t >= 1f)
            Complete();
    }

    void Begin()
    {
        Transform tr = transform;
        if (type == "move" && method == "to")
        {
            from = isLocal ? tr.localPosition : tr.position;
        }
        else if (type == "rotate" && method == "to")
        {
            from = isLocal ? tr.localEulerAngles : tr.eulerAngles;
            to = new Vector3(from.x + Mathf.DeltaAngle(from.x, to.x), from.y + Mathf.DeltaAngle(from.y, to.y), from.z + Mathf.DeltaAngle(from.z, to.z));
        }
        else if (type == "punch")
        {
            from = tr.localScale;
        }
        else if (type == "shake")
        {
            from = tr.eulerAngles;
        }
        applied = Vector3.zero;
    }

    void Apply(float t)
    {
        Transform tr = transform;
        float e = Ease(easeType, t);
        switch (type + "/" + method)
        {
            case "move/to":
                if (isLocal)
                    tr.localPosition = Between(from, to, e);
                else
                    tr.position = Between(from, to, e);
                break;
            case "move/by":
                tr.Translate(amount * e - applied, space);
                applied = amount * e;
                break;
            case "rotate/to":
                if (isLocal)
                    tr.localEulerAngles = Between(from, to, e);
                else
                    tr.eulerAngles = Between(from, to, e);
                break;
            case "rotate/by":
            case "rotate/add":
                tr.Rotate(amount * e - applied, space);
                applied = amount * e;
                break;
            case "punch/scale":
                tr.localScale = from + new Vector3(Punch(amount.x, t), Punch(amount.y, t), Punch(amount.z, t));
                break;
            case "shake/rotation":
                tr.eulerAngles = from;
                float left = 1f - t;
                if (left > 0f)
                    tr.Rotate(new Vector3(Random.Range(-amount.x * left, amount.x * left), Random.Range(-amount.y * left, amount.y * left), Random.Range(-amount.z * left, amount.z * left)), space);
                break;
        }
    }

    float Value(float t)
    {
        return valueFrom + (valueTo - valueFrom) * Ease(easeType, t);
    }

    void Complete()
    {
        Send(onCompleteTarget, onComplete, onCompleteParams);
        if (loopType == LoopType.none || stopped)
        {
            Stop();
            return;
        }
        elapsed = 0f;
        if (loopType == LoopType.pingPong)
            reverse = !reverse;
        else
            Begin();
    }

    static void Send(GameObject target, string methodName, object parameter)
    {
        if (!string.IsNullOrEmpty(methodName) && target)
            target.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
    }

    static Vector3 Between(Vector3 a, Vector3 b, float e)
    {
        return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
    }

    static float Punch(float amplitude, float t)
    {
        if (t <= 0f || t >= 1f)
            return 0f;
        const float period = 0.3f;
        return amplitude * Mathf.Pow(2f, -10f * t) * Mathf.Sin(t * 2f * Mathf.PI / period);
    }

    /// <summary>The eased fraction (0 at the start, exactly 1 at the end; it may overshoot in between) of Penner's curves.</summary>
    static float Ease(EaseType ease, float t)
    {
        if (t >= 1f)
            return 1f;
        const float back = 1.70158f;
        switch (ease)
        {
            case EaseType.easeInOutQuad:
                t *= 2f;
                if (t < 1f)
                    return 0.5f * t * t;
                t -= 1f;
                return -0.5f * (t * (t - 2f) - 1f);
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            case EaseType.easeInOutCubic:
                t *= 2f;
                if (t < 1f)
                    return 0.5f * t * t * t;
                t -= 2f;
                return 0.5f * (t * t * t + 2f);
            case EaseType.easeOutExpo:
                return 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo:
                t *= 2f;
                if (t < 1f)
                    return 0.5f * Mathf.Pow(2f, 10f * (t - 1f));
                t -= 1f;
                return 0.5f * (2f - Mathf.Pow(2f, -10f * t));
            case EaseType.easeInBack:
                return t * t * ((back + 1f) * t - back);
            case EaseType.easeInOutBack:
                const float s = back * 1.525f;
                t *= 2f;
                if (t < 1f)
                    return 0.5f * (t * t * ((s + 1f) * t - s));
                t -= 2f;
                return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
            default:
                return t;
        }
    }
}
