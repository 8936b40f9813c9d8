// A small replacement for the iTween tween plug-in, which no package registry serves: the calls
// that the scripts make. A component on the target moves or scales it over scaled time, ends on the
// target value, sends oncomplete to oncompletetarget and removes itself.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeOutBack
    }

    bool isScale, isBack;
    Vector3 from, to;
    float time, elapsed;
    string oncomplete;
    GameObject oncompletetarget;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, false, (Vector3)args["position"], args);

    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, true, (Vector3)args["scale"], args);

    /// <summary>A new tween replaces a running one of the same kind on the same target.</summary>
    static void Launch(GameObject target, bool isScale, Vector3 to, Hashtable args)
    {
        foreach (var old in target.components.OfType<iTween>().Where(t => t.isScale == isScale).ToList())
        {
            Destroy(old);
        }
        var tween = target.AddComponent<iTween>();
        tween.isScale = isScale;
        tween.from = isScale ? target.transform.localScale : target.transform.position;
        tween.to = to;
        tween.time = Convert.ToSingle(args["time"]);
        tween.isBack = args["easetype"] is EaseType.easeOutBack;
        tween.oncomplete = args["oncomplete"] as string;
        tween.oncompletetarget = args["oncompletetarget"] as GameObject ?? target;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = Math.Min(elapsed / time, 1) - 1;
        // easeOutBack overshoots the end a little before it settles; without it the way is straight.
        float eased = isBack ? 1 + 2.70158f * t * t * t + 1.70158f * t * t : t + 1;
        Vector3 value = t < 0 ? from + (to - from) * eased : to;
        if (isScale)
        {
            transform.localScale = value;
        }
        else
        {
            transform.position = value;
        }
        if (t < 0)
        {
            return;
        }
        Destroy(this);
        if (oncomplete != null)
        {
            oncompletetarget.SendMessage(oncomplete);
        }
    }
}
