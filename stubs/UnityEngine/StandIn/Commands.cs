// Helper of the Unity engine stand-in (not Unity API): the typed commands of the host, for a person
// at a terminal (Run) or a test (Execute). Paths are "/"-separated object names from a root.
//   tree [path]                          the active hierarchy, components and widget state
//   set <path> <value>                   types into an input field (then ends the edit), sets a
//                                        toggle, picks a dropdown option (index or text), a slider value
//                                        or a colour picker's colour (#RRGGBB)
//   click <path>                         clicks the button or toggle at path (the left button goes up
//                                        in the next frame, as after a slider's set)
//   rclick <path>                        right-clicks the object: the button goes down for a frame,
//                                        then up with the click
//   drag <path> <dx> <dy> [Key+Key]      drags the object by an offset over a few frames, keys held
//                                        (the mouse too: it goes down there, moves, goes up and stays)
//   drag <path> <target path> [Key+Key]  drags it onto the target, which gets the drop
//   key <Key>[+<Key>...]                 presses the keys together for a frame (e.g. LeftShift+Tab)
//   call <path> <Component>.<Method> [args]   calls a handler as the Inspector event would; an arg is
//                                        a number, true/false, a "quoted" or plain string, or a path
//   wait [seconds]                       runs frames for that long, or until idle
//   quit                                 asks the application to quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Commands
    {
        /// <summary>Longest default wait, in seconds.</summary>
        const float k_WaitCap = 30f;

        /// <summary>Reads commands line by line until quit or the end of input, printing each result.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    string result = Execute(line);
                    if (result.Length > 0)
                        output.WriteLine(result);
                }
                catch (ArgumentException e)
                {
                    output.WriteLine("error: " + e.Message);
                }
                output.Flush();
                if (Player.hasQuit || line.Trim() == "quit")
                    return;
            }
        }

        /// <summary>Runs one command and returns what it prints; a bad command throws ArgumentException.</summary>
        public static string Execute(string line)
        {
            List<string> words = Split(line);
            string command = words[0];
            List<string> args = words.Skip(1).ToList();
            switch (command)
            {
                case "tree":
                    return Tree(args.Count > 0 ? args[0] : null);
                case "set":
                    Need(args, 2, "set <path> <value>");
                    return Set(Find(args[0]), string.Join(" ", args.Skip(1)));
                case "click":
                    Need(args, 1, "click <path>");
                    return Click(Find(args[0]));
                case "rclick":
                    Need(args, 1, "rclick <path>");
                    return RightClick(Find(args[0]));
                case "drag":
                    Need(args, 2, "drag <path> <dx> <dy> [Key+Key] or drag <path> <target path> [Key+Key]");
                    return Drag(Find(args[0]), args.Skip(1).ToList());
                case "key":
                    Need(args, 1, "key <Key>[+<Key>...]");
                    return Key(Keys(args[0]));
                case "call":
                    Need(args, 2, "call <path> <Component>.<Method> [args]");
                    return Call(Find(args[0]), args[1], args.Skip(2).ToList());
                case "wait":
                    return Wait(args.Count > 0 ? (float?)float.Parse(args[0], CultureInfo.InvariantCulture) : null);
                case "quit":
                    Application.Quit();
                    Player.RunUntil(() => Player.hasQuit, k_WaitCap);
                    return "";
                default:
                    throw new ArgumentException("unknown command " + command + " (tree, set, click, rclick, drag, key, call, wait, quit)");
            }
        }

        static void Need(List<string> args, int count, string usage)
        {
            if (args.Count < count)
                throw new ArgumentException("usage: " + usage);
        }

        /// <summary>Words split on spaces; "double quotes" keep spaces inside a word.</summary>
        static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char ch in line.Trim())
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (ch == ' ' && !quoted)
                {
                    if (word != null)
                        words.Add(word.ToString());
                    word = null;
                }
                else
                {
                    word = (word ?? new StringBuilder()).Append(ch);
                }
            }
            if (word != null)
                words.Add(word.ToString());
            return words;
        }

        /// <summary>The object at a path of names from a root; an active one where names repeat, and for
        /// "Name#n" the n-th active child of that name (a list's second row: ".../ListBoxItem(Clone)#2").</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Trim('/').Split('/');
            IEnumerable<Transform> found = World.s_Roots.Where(t => t.name == names[0]);
            foreach (string name in names.Skip(1))
            {
                int hash = name.LastIndexOf('#');
                if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
                    found = found.SelectMany(t => t.m_Children.Where(c => c.name == name.Substring(0, hash) && c.gameObject.activeInHierarchy).Skip(n - 1).Take(1)).ToList();
                else
                    found = found.SelectMany(t => t.m_Children.Where(c => c.name == name)).ToList();
            }
            Transform match = found.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? found.FirstOrDefault();
            if (match == null)
                throw new ArgumentException("no object at " + path);
            return match.gameObject;
        }

        #region tree

        static string Tree(string path)
        {
            StringBuilder text = new StringBuilder();
            if (path != null)
                Print(Find(path).transform, 0, text);
            else
                foreach (Transform root in World.s_Roots.ToArray())
                    Print(root, 0, text);
            return text.ToString().TrimEnd();
        }

        static void Print(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            IEnumerable<string> components = t.gameObject.m_Components.Where(c => !(c is Transform)).Select(c => c.GetType().Name);
            text.Append(new string(' ', depth * 2)).Append(t.name).Append(" [").Append(string.Join(", ", components)).Append(']');
            text.Append(State(t.gameObject)).AppendLine();
            foreach (Transform child in t.m_Children.ToArray())
                Print(child, depth + 1, text);
        }

        /// <summary>The widget state a user sees: texts, isOn, values, and interactable=false.</summary>
        static string State(GameObject go)
        {
            StringBuilder state = new StringBuilder();
            foreach (Component c in go.m_Components)
            {
                switch (c)
                {
                    case Text label:
                        state.Append(" text=").Append(Quote(label.text));
                        break;
                    case TMP_Text label:
                        state.Append(" text=").Append(Quote(label.text));
                        break;
                    case InputField field:
                        state.Append(" text=").Append(Quote(field.text));
                        break;
                    case TMP_InputField field:
                        state.Append(" text=").Append(Quote(field.text));
                        break;
                    case Toggle toggle:
                        state.Append(" isOn=").Append(toggle.isOn ? "true" : "false");
                        break;
                    case TMP_Dropdown dropdown:
                        state.Append(" value=").Append(dropdown.value);
                        if (dropdown.value >= 0 && dropdown.value < dropdown.options.Count)
                            state.Append(' ').Append(Quote(dropdown.options[dropdown.value].text));
                        break;
                    case Slider slider:
                        state.Append(" value=").Append(slider.value.ToString(CultureInfo.InvariantCulture));
                        break;
                    case Scrollbar scrollbar:
                        state.Append(" value=").Append(scrollbar.value.ToString(CultureInfo.InvariantCulture));
                        break;
                }
                if (c is Selectable selectable && !selectable.IsInteractable())
                    state.Append(" interactable=false");
            }
            return state.ToString();
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        #endregion

        #region set, click, call

        /// <summary>Does what a user does with the widget at the object, firing its events: types the text
        /// (then leaves the field), clicks the toggle if it must change, picks the option or the value.</summary>
        static string Set(GameObject go, string value)
        {
            if (go.GetComponent<ISettable>() is ISettable other && go.activeInHierarchy)
                return other.Set(value);
            Selectable widget = go.GetComponents<Selectable>().FirstOrDefault(s => s is InputField || s is TMP_InputField || s is Toggle || s is TMP_Dropdown || s is Slider || s is Scrollbar);
            if (widget == null)
                throw new ArgumentException(go.name + " has no input field, toggle, dropdown or slider");
            if (!widget.IsActive() || !widget.IsInteractable())
                throw new ArgumentException(go.name + " is not active or not interactable");
            switch (widget)
            {
                case TMP_InputField tmpField:
                    Guarded(() => tmpField.TypeText(value));
                    break;
                case InputField field:
                    Guarded(() => field.TypeText(value));
                    break;
                case Toggle toggle:
                    if (toggle.isOn != (bool)Argument(value, typeof(bool)))
                        Guarded(() => toggle.OnPointerClick(LeftClick()));
                    break;
                case TMP_Dropdown dropdown:
                    int index = dropdown.options.FindIndex(o => o.text == value);
                    if (index < 0)
                        index = (int)Argument(value, typeof(int));
                    Guarded(() => dropdown.value = index);
                    break;
                case Slider slider:
                    float sliderValue = (float)Argument(value, typeof(float));
                    Guarded(() => slider.value = sliderValue);
                    Input.s_ButtonUp[0] = true;
                    break;
                case Scrollbar scrollbar:
                    float scrollValue = (float)Argument(value, typeof(float));
                    Guarded(() => scrollbar.value = scrollValue);
                    break;
            }
            return State(go).Trim();
        }

        static PointerEventData LeftClick()
        {
            return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
        }

        /// <summary>Sends a pointer click as the event system does: to the first object from here up that
        /// handles clicks; nothing under a CanvasGroup that blocks no raycasts.</summary>
        static string Click(GameObject go)
        {
            CheckPointerTarget(go);
            Transform target = go.transform;
            while (target != null && target.GetComponent<IPointerClickHandler>() == null)
                target = target.parent;
            if (target == null)
                throw new ArgumentException(go.name + " takes no clicks");
            IPointerClickHandler[] handlers = target.GetComponents<IPointerClickHandler>();
            if (handlers.OfType<Selectable>().Any(s => !s.IsInteractable()))
                throw new ArgumentException(target.name + " is not interactable");
            Input.s_MousePosition = go.transform.position;
            foreach (IPointerClickHandler handler in handlers)
                Guarded(() => handler.OnPointerClick(LeftClick()));
            Input.s_ButtonUp[0] = true;
            return State(target.gameObject).Trim();
        }

        static void CheckPointerTarget(GameObject go)
        {
            if (!go.activeInHierarchy)
                throw new ArgumentException(go.name + " is not active");
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(g => !g.blocksRaycasts))
                    throw new ArgumentException(go.name + " does not take the pointer (a CanvasGroup on " + t.name + " blocks it)");
        }

        /// <summary>The object from here up that handles T, as ExecuteEvents.GetEventHandler finds it; null if none.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            Transform t = go.transform;
            while (t != null && !t.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled))
                t = t.parent;
            return t?.gameObject;
        }

        /// <summary>Sends an event to the active and enabled T handlers of the object, as ExecuteEvents does.</summary>
        static void Send<T>(GameObject go, Action<T> send)
        {
            if (go == null)
                return;
            foreach (T handler in go.GetComponents<T>())
                if (!(handler is Behaviour b) || b.isActiveAndEnabled)
                    Guarded(() => send(handler));
        }

        /// <summary>The right button goes down on the object for a frame, then up: pointer up and click.</summary>
        static string RightClick(GameObject go)
        {
            CheckPointerTarget(go);
            PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right, clickCount = 1, position = go.transform.position };
            GameObject pressed = Handler<IPointerDownHandler>(go);
            GameObject clicked = Handler<IPointerClickHandler>(go);
            Input.s_MousePosition = go.transform.position;
            Input.s_Button[1] = Input.s_ButtonDown[1] = true;
            Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            Player.RunFrame();
            Input.s_Button[1] = false;
            Input.s_ButtonUp[1] = true;
            Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(clicked, h => h.OnPointerClick(data));
            return State(go).Trim();
        }

        /// <summary>Drags with the left button over a few frames, keys held: pointer down, begin drag, a drag
        /// each frame, then pointer up, the drop on the target (if any) and end drag. The mouse moves with it
        /// and stays where it ends, also over an object that no drag handler takes (code that reads Input).</summary>
        static string Drag(GameObject go, List<string> args)
        {
            CheckPointerTarget(go);
            Vector2 start = go.transform.position, end;
            GameObject dropTarget = null;
            int keysAt;
            if (args.Count >= 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy))
            {
                end = start + new Vector2(dx, dy);
                keysAt = 2;
            }
            else
            {
                dropTarget = Find(args[0]);
                end = dropTarget.transform.position;
                keysAt = 1;
            }
            KeyCode[] keys = args.Count > keysAt ? Keys(args[keysAt]) : new KeyCode[0];
            GameObject dragged = Handler<IDragHandler>(go) ?? Handler<IBeginDragHandler>(go);
            PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = start, pointerDrag = dragged };
            GameObject pressed = Handler<IPointerDownHandler>(go);

            Input.s_Held.UnionWith(keys);
            Input.s_Down.UnionWith(keys);
            Input.s_MousePosition = start;
            Input.s_Button[0] = Input.s_ButtonDown[0] = true;
            Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            Player.RunFrame();
            Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            const int steps = 5;
            for (int i = 1; i <= steps; i++)
            {
                data.position = start + (end - start) * ((float)i / steps);
                Input.s_MousePosition = data.position;
                Send<IDragHandler>(dragged, h => h.OnDrag(data));
                Player.RunFrame();
            }
            Input.s_Button[0] = false;
            Input.s_ButtonUp[0] = true;
            Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (dropTarget != null)
                Send<IDropHandler>(Handler<IDropHandler>(dropTarget), h => h.OnDrop(data));
            Send<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            Player.RunFrame();
            Input.s_Held.ExceptWith(keys);
            return State(go).Trim();
        }

        static KeyCode[] Keys(string text)
        {
            return text.Split('+').Select(k => Enum.TryParse(k, true, out KeyCode key) ? key : throw new ArgumentException("no key " + k)).ToArray();
        }

        /// <summary>The keys go down together, are held for a frame, then come up.</summary>
        static string Key(KeyCode[] keys)
        {
            Input.s_Held.UnionWith(keys);
            Input.s_Down.UnionWith(keys);
            Player.RunFrame();
            Input.s_Held.ExceptWith(keys);
            return "";
        }

        /// <summary>Calls Component.Method on the object with the arguments converted to its parameters.</summary>
        static string Call(GameObject go, string target, List<string> args)
        {
            int dot = target.LastIndexOf('.');
            if (dot < 0)
                throw new ArgumentException("expected <Component>.<Method>, got " + target);
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            Component component = ComponentNamed(go, typeName);
            if (component == null)
                throw new ArgumentException(go.name + " has no component " + typeName);
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count);
            if (method == null)
                throw new ArgumentException(typeName + " has no public " + methodName + " taking " + args.Count + " argument(s)");
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = parameters.Select((p, i) => i < args.Count ? Argument(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            object result = null;
            Guarded(() => result = method.Invoke(component, values));
            return result == null ? "" : result.ToString();
        }

        /// <summary>The object's component whose type has the name or the full name, as `call` and a view's listeners name it.</summary>
        internal static Component ComponentNamed(GameObject go, string typeName)
        {
            return go.m_Components.FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
        }

        static object Argument(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(GameObject))
                return Find(text);
            if (typeof(Component).IsAssignableFrom(type))
                return Find(text).GetComponent(type) ?? throw new ArgumentException("no " + type.Name + " at " + text);
            try
            {
                return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new ArgumentException("\"" + text + "\" is no " + type.Name);
            }
        }

        /// <summary>Runs a user action; an exception in the app's handler is logged, as Unity's event system does.</summary>
        static void Guarded(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion

        static string Wait(float? seconds)
        {
            if (seconds.HasValue)
            {
                Player.RunUntil(() => false, seconds.Value);
                return "";
            }
            if (Player.RunUntilIdle(k_WaitCap))
                return "";
            return Player.hasQuit ? "the application has quit" : "still busy after " + k_WaitCap + " s";
        }
    }

    /// <summary>A third-party stand-in's widget that `set` drives as its user would (the colour picker);
    /// returns the state it now shows, throws ArgumentException on a value it can't take.</summary>
    public interface ISettable
    {
        string Set(string value);
    }
}
