// Plain stand-in for the iTween tweening library, not the real one: MoveTo and ScaleTo move the
// object's world position or local scale over "time" seconds with the named ease, then call the
// "oncomplete" method by name on the object's components.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInQuad, easeOutQuad, easeOutSine, easeInBack, linear }

	bool _isScale;
	Vector3 _from;
	Vector3 _to;
	float _time;
	float _elapsed;
	EaseType _ease = EaseType.linear;
	string _onComplete;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween._from = target.transform.position;
		tween._to = (Vector3)args["position"];
		tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		if (args.ContainsKey("easetype"))
			tween._ease = (EaseType)Enum.Parse(typeof(EaseType), args["easetype"].ToString());
		tween._onComplete = args["oncomplete"] as string;
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		iTween tween = target.AddComponent<iTween>();
		tween._isScale = true;
		tween._from = target.transform.localScale;
		tween._to = scale;
		tween._time = time;
	}

	public static void Stop(GameObject target)
	{
		foreach (Component component in target.GetComponents<iTween>())
			Destroy(component);
	}

	void Update()
	{
		_elapsed += Time.deltaTime;
		float t = _time <= 0f ? 1f : Mathf.Clamp01(_elapsed / _time);
		Vector3 value = _from + (_to - _from) * Ease(t);
		if (_isScale)
			transform.localScale = value;
		else
			transform.position = value;
		if (t < 1f)
			return;
		Destroy(this);
		if (_onComplete == null)
			return;
		foreach (Component component in gameObject.GetComponents<Component>())
		{
			MethodInfo method = component.GetType().GetMethod(_onComplete, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method != null)
				method.Invoke(component, null);
		}
	}

	float Ease(float t)
	{
		switch (_ease)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return t * (2f - t);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInBack: return t * t * (2.70158f * t - 1.70158f);
			default: return t;
		}
	}
}
