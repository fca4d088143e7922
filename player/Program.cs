// The console host that does the Unity player's part: it boots the game, runs its first second,
// then reads one command a line from standard input (see README.md) and prints the log as it comes.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives the game from standard input: Main reads and filters lines, Execute maps each first word
/// to a frame step, UI event or field change, Call handles any other word by reflection, and Show
/// prints what is visible.
/// </summary>
static class Program
{
    /// <summary>
    /// Call resolves a command's first word as a type name in this assembly, with its namespace if
    /// it has one.
    /// </summary>
    static readonly Assembly game = typeof(GameManager).Assembly;

    static void Main()
    {
        // UTF-8 so non-ASCII text printed from the game, such as Show's labels, comes out intact.
        Console.OutputEncoding = Encoding.UTF8;
        Engine.Boot(game);
        Engine.Run(1f);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // Any exception, even the IndexOutOfRangeException of a missing argument, is reported
            // on standard error and the loop goes on; whatever the command changed before failing
            // stays changed.
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot run '" + line + "': " + e.Message);
            }
        }
    }

    static void Execute(string _line)
    {
        // Split on spaces only, with empty entries dropped: 'wait  0.5' gives two parts.
        string[] parts = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "wait":
                // InvariantCulture parses '0.5' the same under any locale.
                Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            // Input commands run one frame, so the game sees each finger position.
            case "touch":
                Engine.Touch(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
                Engine.Step();
                break;
            case "release":
                Engine.Release();
                Engine.Step();
                break;
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                Engine.Step();
                break;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "show":
                Show();
                break;
            case "type":
                // Keeps the text after the object name with its inner spaces: in 'type
                // nameInputField  Tom  Cat', IndexOf from 5, just past 'type ', finds the name;
                // skipping its length leaves '  Tom  Cat', trimmed to 'Tom  Cat'. With no text the
                // field is emptied.
                string text = parts.Length > 2 ? _line.Substring(_line.IndexOf(parts[1], 5) + parts[1].Length).Trim() : "";
                // GameObject.Find matches active objects by name, and Bootstrap names UI objects
                // after the fields that hold them.
                GameObject.Find(parts[1]).GetComponent<InputField>().text = text;
                break;
            // The EventSystem's part: pointer down, a frame, then pointer up and click, a frame.
            case "press":
                GameObject pressed = GameObject.Find(parts[1]);
                foreach (IPointerDownHandler handler in pressed.GetComponents<IPointerDownHandler>())
                {
                    handler.OnPointerDown(new PointerEventData());
                }
                // The frame between down and up lets anything reacting to the held state run once
                // before release.
                Engine.Step();
                foreach (IPointerUpHandler handler in pressed.GetComponents<IPointerUpHandler>())
                {
                    handler.OnPointerUp(new PointerEventData());
                }
                foreach (IPointerClickHandler handler in pressed.GetComponents<IPointerClickHandler>())
                {
                    handler.OnPointerClick(new PointerEventData());
                }
                Engine.Step();
                break;
            case "toggle":
                Toggle toggle = GameObject.Find(parts[1]).GetComponent<Toggle>();
                // Assigning isOn goes through Toggle's setter, which fires its value-changed
                // listeners; no frame is stepped.
                toggle.isOn = !toggle.isOn;
                break;
            default:
                // Any other first word names a type: 'TypeName Method arg…' calls Method on that
                // type's live object.
                Call(parts);
                break;
        }
    }

    /// <summary>
    /// What a scene button does: a public method of the live component, with converted arguments.
    /// </summary>
    static void Call(string[] _parts)
    {
        Type type = game.GetType(_parts[0]) ?? throw new ArgumentException("no type " + _parts[0]);
        // FindObjectOfType finds one active instance; an object under an inactive parent is not
        // found.
        UnityEngine.Object target = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no live " + _parts[0]);
        string[] args = _parts.Skip(2).ToArray();
        // Overloads are tried in order; the first whose arguments all convert is called.
        MethodInfo method = null;
        object[] values = null;
        // A candidate has at least as many parameters as arguments and no more required ones: for
        // two arguments, M(int a, int b, bool c = false) qualifies and M(int a) does not.
        foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m =>
            m.Name == _parts[1] && m.GetParameters().Length >= args.Length && m.GetParameters().Count(p => !p.IsOptional) <= args.Length))
        {
            // Only conversion failures move on to the next candidate; any other exception reaches
            // Main.
            try
            {
                // Given arguments convert by position and the rest take their defaults: '3 4'
                // gives {3, 4, false} for that M.
                values = m.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                method = m;
                break;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
        }
        if (method == null)
        {
            throw new ArgumentException("no method " + _parts[1] + " taking " + args.Length + " arguments that convert");
        }
        try
        {
            object result = method.Invoke(target, values);
            // An IEnumerator result is returned unstarted and not printed; a null result prints '=
            // '.
            if (method.ReturnType != typeof(void) && !(result is System.Collections.IEnumerator))
            {
                Console.WriteLine("= " + result);
            }
        }
        catch (TargetInvocationException e)
        {
            // The game method's own exception goes to Unity's log rather than to standard error.
            Debug.LogException(e.InnerException);
        }
    }

    static object Convert(string _value, Type _type)
    {
        // Enum names parse case-insensitively; otherwise 'abc' for an int throws FormatException,
        // which lets Call try the next overload.
        if (_type.IsEnum)
        {
            return Enum.Parse(_type, _value, true);
        }
        return System.Convert.ChangeType(_value, _type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The screen: each active Text as "name: text", each active Button as "[name]"; a disabled
    /// Canvas hides what is under it.
    /// </summary>
    static void Show()
    {
        // FindObjectsOfType covers active objects only, and its order is the print order.
        foreach (Component c in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (!IsEnabled(c) || !Visible(c.transform))
            {
                continue;
            }
            if (c is Text t)
            {
                Console.WriteLine(c.name + ": " + t.text.Replace("\n", " "));
            }
            else if (c is Button)
            {
                Console.WriteLine("[" + c.name + "]");
            }
        }
    }

    static bool IsEnabled(Component _c) => !(_c is Behaviour b) || b.enabled;

    static bool Visible(Transform _t)
    {
        for (; _t != null; _t = _t.parent)
        {
            Canvas canvas = _t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return false;
            }
        }
        return true;
    }
}
