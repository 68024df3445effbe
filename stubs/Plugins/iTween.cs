// Stand-in for the iTween plug-in: the tweens the game starts, run each frame over game time (see README).
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutCubic, easeOutExpo, easeOutBounce }

	public enum LoopType { none, loop }

	string kind;
	Hashtable args;
	Func<Transform, Action<float>> start;
	Action<float> apply;
	float elapsed;

	// Keys are lower-cased, as iTween reads them case-blind ("easeType" in its samples).
	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable();
		for (int i = 0; i < args.Length; i += 2)
			hash[((string)args[i]).ToLowerInvariant()] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, "move", t =>
	{
		bool local = args["islocal"] is true;
		Vector3 from = local ? t.localPosition : t.position;
		Action<Vector3> set = v => { if (local) t.localPosition = v; else t.position = v; };
		// A path is followed in straight lines from where the object is (iTween draws a curve through the points).
		if (args["path"] is Vector3[] path)
		{
			Vector3[] points = path.Prepend(from).ToArray();
			return p =>
			{
				float s = p * (points.Length - 1);
				int i = Math.Clamp((int)s, 0, points.Length - 2);
				set(Vector3.LerpUnclamped(points[i], points[i + 1], s - i));
			};
		}
		Vector3 to = args["position"] is Vector3 position ? position : Amounts(args, from);
		return p => set(Vector3.LerpUnclamped(from, to, p));
	});

	public static void MoveBy(GameObject target, Hashtable args) => Launch(target, args, "move", t =>
	{
		Vector3 from = t.localPosition, by = Amounts(args, Vector3.zero);
		return p => t.localPosition = from + by * p;
	});

	public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, "scale", t =>
	{
		Vector3 from = t.localScale, to = Amounts(args, from);
		return p => t.localScale = Vector3.LerpUnclamped(from, to, p);
	});

	public static void ScaleAdd(GameObject target, Hashtable args) => Launch(target, args, "scale", t =>
	{
		Vector3 from = t.localScale, to = from + Amounts(args, Vector3.zero);
		return p => t.localScale = Vector3.LerpUnclamped(from, to, p);
	});

	// "x" in whole turns about the object's own x axis (the only key the game gives).
	public static void RotateBy(GameObject target, Hashtable args) => Launch(target, args, "rotate", t =>
	{
		Quaternion from = t.localRotation;
		float turns = Amount(args, "x", 0f);
		return p => t.localRotation = from * Quaternion.AngleAxis(360f * turns * p, Vector3.right);
	});

	public static void Stop(GameObject target) => Stop(target, null);

	// Gizmos are not drawn headless.
	public static void DrawPath(Vector3[] path) { }

	// As in iTween, a new tween stops one of the same kind already running on the object.
	static void Launch(GameObject target, Hashtable args, string kind, Func<Transform, Action<float>> start)
	{
		Stop(target, kind);
		var tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.start = start;
		tween.elapsed = -Amount(args, "delay", 0f);
	}

	static void Stop(GameObject target, string kind)
	{
		foreach (var tween in target.GetComponentsInChildren<iTween>(true).Where(t => t.gameObject == target && (kind == null || t.kind == kind)))
		{
			tween.enabled = false;
			Destroy(tween);
		}
	}

	// The values come as int, float or double.
	static float Amount(Hashtable args, string key, float otherwise) => args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise;

	static Vector3 Amounts(Hashtable args, Vector3 otherwise) =>
		new Vector3(Amount(args, "x", otherwise.x), Amount(args, "y", otherwise.y), Amount(args, "z", otherwise.z));

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed < 0f)
			return;
		// The start values are taken when the delay is over.
		apply ??= start(transform);
		float time = Amount(args, "time", 1f);
		float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		apply(Ease(t));
		if (t < 1f)
			return;
		if (args["looptype"] is LoopType.loop)
			elapsed = 0f;
		else
			Destroy(this);
		if (args["oncomplete"] is string method)
			(args["oncompletetarget"] as GameObject ?? gameObject).SendMessage(method, args["oncompleteparams"]);
	}

	// Ease names given as strings (iTween's samples) get iTween's default, easeOutExpo.
	float Ease(float t) => (args["easetype"] is EaseType e ? e : EaseType.easeOutExpo) switch
	{
		EaseType.easeInQuad => t * t,
		EaseType.easeOutQuad => t * (2f - t),
		EaseType.easeInOutQuad => t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t),
		EaseType.easeOutCubic => 1f + (t - 1f) * (t - 1f) * (t - 1f),
		EaseType.easeOutExpo => t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t),
		EaseType.easeOutBounce => t < 1f / 2.75f ? Bounce(t, 0f)
			: t < 2f / 2.75f ? Bounce(t - 1.5f / 2.75f, 0.75f)
			: t < 2.5f / 2.75f ? Bounce(t - 2.25f / 2.75f, 0.9375f)
			: Bounce(t - 2.625f / 2.75f, 0.984375f),
		_ => t,
	};

	static float Bounce(float t, float height) => 7.5625f * t * t + height;
}
