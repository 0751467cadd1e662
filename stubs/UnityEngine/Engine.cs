// Stand-in for the Unity engine: the runtime behind the object model (lifecycle, messages, coroutines, timers, cloning).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static bool inEndOfFrame;

		class Invocation
		{
			public MonoBehaviour owner;
			public string name;
			public float due, rate;
			public bool cancelled;
		}

		const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// ---------- registry ----------

		internal static void Register(GameObject go) => gameObjects.Add(go);

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			for (int i = 0; i < gameObjects.Count; i++)
			{
				GameObject go = gameObjects[i];
				if (!go.destroyed && !go.transformComponent.root.gameObject.isAsset) yield return go;
			}
		}

		// ---------- reflection ----------

		static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, string), List<MethodInfo>> messages = new Dictionary<(Type, string), List<MethodInfo>>();

		static MethodInfo Magic(Type type, string name)
		{
			if (magic.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(AllInstance))
					if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.ContainsGenericParameters) { m = mi; break; }
			magic[(type, name)] = m;
			return m;
		}

		static List<MethodInfo> MessageMethods(Type type, string name)
		{
			if (messages.TryGetValue((type, name), out List<MethodInfo> list)) return list;
			list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(AllInstance))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters) list.Add(mi);
			messages[(type, name)] = list;
			return list;
		}

		internal static MethodInfo FindMessageMethod(Type type, string name, object value)
		{
			MethodInfo zero = null;
			foreach (MethodInfo mi in MessageMethods(type, name))
			{
				ParameterInfo[] ps = mi.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = mi; continue; }
				Type pt = ps[0].ParameterType;
				if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value)) return mi;
			}
			return zero;
		}

		internal static void LogException(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Debug.LogException(e);
		}

		static object Invoke(Component target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (Exception e) { LogException(e); return null; }
		}

		internal static object CallMagic(MonoBehaviour mb, string name)
		{
			MethodInfo m = Magic(mb.GetType(), name);
			return m == null ? null : Invoke(mb, m, null);
		}

		internal static void CallMagic(MonoBehaviour mb, string name, object arg)
		{
			foreach (MethodInfo m in MessageMethods(mb.GetType(), name))
				if (m.GetParameters().Length == 1) { Invoke(mb, m, new[] { arg }); return; }
			CallMagic(mb, name);
		}

		internal static bool Deliver(GameObject go, string name, object value)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour mb)) continue;
				MethodInfo m = FindMessageMethod(c.GetType(), name, value);
				if (m == null) continue;
				any = true;
				object[] args = null;
				if (m.GetParameters().Length == 1)
				{
					Type pt = m.GetParameters()[0].ParameterType;
					args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				if (Invoke(c, m, args) is IEnumerator routine && go.activeInHierarchy) StartCoroutine(mb, routine, null);
			}
			return any;
		}

		// ---------- components and lifecycle ----------

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go.destroyed) return null;
			if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent: cannot add " + type.FullName + " to " + go.name);
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
			Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			c.owner = go;
			go.components.Add(c);
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try { ctor?.Invoke(c, null); }
			catch (Exception e) { LogException(e); }
			c.OnAttach();
			if (c is MonoBehaviour mb && go.activeInHierarchy) Awaken(mb);
			return c;
		}

		static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.transformComponent;
			if (type.IsInstanceOfType(old)) return old;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.owner = go;
			t.CopyLocal(old);
			t.parentTransform = old.parentTransform;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
			t.children.AddRange(old.children);
			foreach (Transform c in t.children) c.parentTransform = t;
			go.components[go.components.IndexOf(old)] = t;
			go.transformComponent = t;
			old.destroyed = true;
			return t;
		}

		static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken) return;
			mb.awoken = true;
			behaviours.Add(mb);
			CallMagic(mb, "Awake");
			if (!mb.destroyed && mb.enabledFlag && mb.owner.activeInHierarchy) DoEnable(mb);
		}

		static void DoEnable(MonoBehaviour mb)
		{
			if (mb.enabledState) return;
			mb.enabledState = true;
			CallMagic(mb, "OnEnable");
		}

		static void DoDisable(MonoBehaviour mb)
		{
			if (!mb.enabledState) return;
			mb.enabledState = false;
			CallMagic(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.awoken || !mb.owner.activeInHierarchy) return;
			if (mb.enabledFlag) DoEnable(mb);
			else DoDisable(mb);
		}

		static void Subtree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.children) Subtree(c, list);
		}

		internal static void ChangeActivation(GameObject go, Action change)
		{
			List<GameObject> tree = new List<GameObject>();
			Subtree(go.transformComponent, tree);
			bool[] before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++) before[i] = tree[i].activeInHierarchy;
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject g = tree[i];
				if (g.destroyed || g.activeInHierarchy == before[i]) continue;
				bool now = !before[i];
				foreach (Component c in g.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (g.activeInHierarchy != now) break;
					if (now)
					{
						if (!mb.awoken) Awaken(mb);
						else if (mb.enabledFlag) DoEnable(mb);
					}
					else
					{
						DoDisable(mb);
						StopCoroutines(mb, _ => true);
					}
				}
			}
		}

		// ---------- destruction ----------

		internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroys.Add((obj, Time.time + Math.Max(0f, delay)));

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = new List<GameObject>();
				Subtree(go.transformComponent, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) DestroyCallbacks(c);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components) c.destroyed = true;
					g.destroyed = true;
				}
				go.transformComponent.parentTransform?.children.Remove(go.transformComponent);
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component comp)
			{
				DestroyCallbacks(comp);
				comp.destroyed = true;
				comp.owner?.components.Remove(comp);
			}
			else obj.destroyed = true;
		}

		static void DestroyCallbacks(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				DoDisable(mb);
				StopCoroutines(mb, _ => true);
				CancelInvokes(mb, null);
				if (mb.awoken) CallMagic(mb, "OnDestroy");
			}
			c.OnDetach();
		}

		// ---------- coroutines ----------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = name };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.done) return;
			bool moved;
			try { moved = co.routine.MoveNext(); }
			catch (Exception e)
			{
				LogException(e);
				Finish(co);
				return;
			}
			if (co.done) return;
			if (!moved)
			{
				Finish(co);
				return;
			}
			object y = co.routine.Current;
			co.wait = y;
			co.waitFrame = Time.frameCount;
			co.waitInEndPhase = inEndOfFrame;
			if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
			else if (y is Coroutine other)
			{
				if (!other.done) other.waiters.Add(co);
			}
			else if (y is IEnumerator nested && !(y is CustomYieldInstruction))
			{
				Coroutine child = new Coroutine { owner = co.owner, routine = nested, parent = co };
				co.wait = child;
				child.waiters.Add(co);
				coroutines.Add(child);
				Step(child);
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			foreach (Coroutine w in co.waiters.ToArray())
				if (!w.done && w.wait == co) Step(w);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == (object)owner && !co.done && match(co)) Stop(co);
		}

		static void Stop(Coroutine co)
		{
			co.done = true;
			if (co.wait is Coroutine child && child.parent == co && !child.done) Stop(child);
		}

		static bool Ready(Coroutine co)
		{
			object w = co.wait;
			if (inEndOfFrame)
				return w is WaitForEndOfFrame && !(co.waitFrame == Time.frameCount && co.waitInEndPhase);
			if (w is WaitForEndOfFrame || co.waitFrame >= Time.frameCount) return false;
			switch (w)
			{
				case WaitForSeconds _: return Time.time >= co.resumeTime;
				case CustomYieldInstruction cy:
					try { return !cy.keepWaiting; }
					catch (Exception e) { LogException(e); return true; }
				case AsyncOperation ao: return ao.isDone;
				case Coroutine c: return c.done;
				// Any other yield value resumes on the next frame's pass. This stub has no
				// fixed-step phase, so nothing waits for a physics step the way Unity's
				// WaitForFixedUpdate does.
				default: return true;
			}
		}

		static void CoroutinePass(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed) { co.done = true; continue; }
				if (Ready(co)) Step(co);
			}
			inEndOfFrame = false;
			coroutines.RemoveAll(c => c.done);
		}

		// ---------- Invoke timers ----------

		internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float rate)
		{
			invokes.Add(new Invocation { owner = owner, name = name, due = Time.time + delay, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name)
		{
			foreach (Invocation i in invokes)
				if (i.owner == (object)owner && (name == null || i.name == name)) i.cancelled = true;
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			foreach (Invocation i in invokes)
				if (!i.cancelled && i.owner == (object)owner && (name == null || i.name == name)) return true;
			return false;
		}

		static void InvokePass()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || i.due > Time.time) continue;
				if (i.owner.destroyed) { i.cancelled = true; continue; }
				if (i.rate < 0f) i.cancelled = true;
				else i.due += Math.Max(i.rate, 0.0001f);
				MethodInfo m = Magic(i.owner.GetType(), i.name);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
				else Invoke(i.owner, m, null);
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// ---------- the frame ----------

		static MonoBehaviour[] Snapshot() => behaviours.ToArray();

		static void StartPass()
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (CallMagic(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
			}
		}

		static void UpdatePass(string name)
		{
			foreach (MonoBehaviour mb in Snapshot())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallMagic(mb, name);
		}

		static void DestroyPass()
		{
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				(Object obj, float due) = pendingDestroys[i];
				if (due > Time.time) continue;
				pendingDestroys.RemoveAt(i--);
				if (obj) DestroyNow(obj);
			}
			gameObjects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		/// <summary>
		/// Unlike Unity's player loop, this frame has no FixedUpdate, physics, OnGUI or rendering
		/// step, so those callbacks never run.
		/// </summary>
		internal static void RunFrame()
		{
			StartPass();
			UpdatePass("Update");
			InvokePass();
			CoroutinePass(false);
			UpdatePass("LateUpdate");
			CoroutinePass(true);
			DestroyPass();
		}

		internal static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour mb in Snapshot())
				if (!mb.destroyed && mb.awoken) CallMagic(mb, name, arg);
		}

		internal static void Reset()
		{
			// Objects made while tearing down (an OnDestroy reaching a lazy singleton) go too.
			for (List<GameObject> roots; (roots = gameObjects.FindAll(go => !go.destroyed && go.transformComponent.parentTransform == null)).Count > 0;)
				foreach (GameObject go in roots) DestroyNow(go);
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			invokes.Clear();
		}

		// ---------- Instantiate ----------

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component src && (!(src is Transform) || src is RectTransform)) CopyFields(src, (Component)pair.Value, map);
			Transform rt = root.transformComponent;
			if (parent != null)
			{
				rt.parentTransform = parent;
				parent.children.Add(rt);
			}
			else
			{
				rt.position = srcGo.transformComponent.position;
				rt.rotation = srcGo.transformComponent.rotation;
			}
			if (position.HasValue) rt.position = position.Value;
			if (rotation.HasValue) rt.rotation = rotation.Value;
			if (root.activeInHierarchy)
			{
				List<GameObject> tree = new List<GameObject>();
				Subtree(rt, tree);
				foreach (GameObject g in tree)
				{
					if (!g.activeInHierarchy) continue;
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb && !mb.destroyed && g.activeInHierarchy) Awaken(mb);
				}
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, src.transformComponent.GetType());
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			Transform t = go.transformComponent;
			t.CopyLocal(src.transformComponent);
			map[src.transformComponent] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
				n.owner = go;
				go.components.Add(n);
				ConstructorInfo ctor = c.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				try { ctor?.Invoke(n, null); }
				catch (Exception e) { LogException(e); }
				if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
				map[c] = n;
			}
			foreach (Transform child in src.transformComponent.children)
			{
				GameObject cg = CloneTree(child.gameObject, map);
				cg.transformComponent.parentTransform = t;
				t.children.Add(cg.transformComponent);
			}
			foreach (Component c in go.components) c.OnAttach();
			return go;
		}

		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
			{
				// Engine components copy their whole state; the plugin stand-ins too (their state is not marked up for
				// serialization); the game's own components copy what Unity serializes.
				bool engineType = t.Assembly == engineAssembly;
				bool pluginType = t.Assembly.GetName().Name == "Plugins";
				foreach (FieldInfo f in t.GetFields(AllInstance))
				{
					if (f.IsNotSerialized || (!engineType && (f.IsInitOnly || (!pluginType && !Serialized(f))))) continue;
					object v = f.GetValue(src);
					if (engineType)
					{
						f.SetValue(dst, v is Object o && map.TryGetValue(o, out Object m) ? m : v);
						continue;
					}
					if (CopyValue(v, f.FieldType, map, 0, out object copy)) f.SetValue(dst, copy);
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static bool CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = v;
			if (depth > 6) return false;
			if (v == null) return !typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface;
			if (v is Delegate) return false;
			if (v is string || type.IsPrimitive || type.IsEnum) return true;
			if (v is Object o)
			{
				copy = map.TryGetValue(o, out Object m) ? m : o;
				return true;
			}
			if (v is Array arr)
			{
				Type et = type.IsArray ? type.GetElementType() : typeof(object);
				Array na = Array.CreateInstance(v.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
					if (CopyValue(arr.GetValue(i), et, map, depth + 1, out object e)) na.SetValue(e, i);
				copy = na;
				return true;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, list = (IList)Activator.CreateInstance(vt);
				Type et = vt.GetGenericArguments()[0];
				foreach (object item in src)
					list.Add(CopyValue(item, et, map, depth + 1, out object e) ? e : null);
				copy = list;
				return true;
			}
			if (vt.IsValueType) return true;
			string asm = vt.Assembly.GetName().Name;
			if (!vt.IsSerializable || asm.StartsWith("System") || asm.StartsWith("Microsoft") || asm == "netstandard" || asm == "mscorlib") return false;
			object n = RuntimeHelpers.GetUninitializedObject(vt);
			for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(AllInstance))
					if (!f.IsNotSerialized && CopyValue(f.GetValue(v), f.FieldType, map, depth + 1, out object fc)) f.SetValue(n, fc);
			copy = n;
			return true;
		}
	}
}
